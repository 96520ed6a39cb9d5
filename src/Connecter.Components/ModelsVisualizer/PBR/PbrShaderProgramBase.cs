/*
 * Base for PBR shader programs. It creates the GL program, registers the three image-based
 * lighting texture slots, and uploads camera, transform, light, environment rotation, IBL switch
 * and height scale values to named uniforms. Subclasses decide how a material is uploaded through
 * the abstract SetMaterial. The IBL texture properties read and write the program's slots directly
 * and pass OwnsTextures along with each texture.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal abstract class PbrShaderProgramBase
    {
        protected readonly GLShaderProgram mShaderProgram;

        private bool mUseIBL;
        private float mHeightMapScale;

        public abstract void SetMaterial(IGLPbrMaterial material);

        public bool OwnsTextures { get; private set; }

        /// <summary>
        /// The setter writes the uniform only when the value changes. Because the field starts at
        /// false, assigning false before ever assigning true sends nothing to the shader.
        /// </summary>
        public bool UseIBL
        {
            get
            {
                return mUseIBL;
            }
            set
            {
                if(mUseIBL == value)
                {
                    return;
                }

                mUseIBL = value;
                SetUseIBL(value);
            }
        }

        /// <summary>
        /// Same change check as UseIBL: the field starts at 0, so setting 0 first uploads nothing,
        /// while setting 0.05 and then 0.05 again uploads once.
        /// </summary>
        public float HeightMapScale
        {
            get
            {
                return mHeightMapScale;
            }
            set
            {
                if(mHeightMapScale == value)
                {
                    return;
                }

                mHeightMapScale = value;
                SetHeightMapScale(mHeightMapScale);
            }
        }

        public IGLTexture BrdfIntegrationMap
        {
            get
            {
                // The lookup succeeds because the constructor registers this slot; First would
                // throw if the name were missing.
                return mShaderProgram.TextureSlots.First(s => s.TextureName == "brdfIntegrationMap").Texture;
            }
            set
            {
                mShaderProgram.FillTextureSlot("brdfIntegrationMap", value, OwnsTextures);
            }
        }

        /// <summary>
        /// EnvironmentMap is another name for IrradianceMap: both read and fill the irradianceMap
        /// slot, and there is no separate environment slot.
        /// </summary>
        public IGLTexture EnvironmentMap
        {
            get
            {
                return IrradianceMap;
            }
            set
            {
                IrradianceMap = value;
            }
        }

        public IGLTexture IrradianceMap
        {
            get
            {
                return this.mShaderProgram.TextureSlots.First(s => s.TextureName == "irradianceMap").Texture;
            }
            set
            {
                mShaderProgram.FillTextureSlot("irradianceMap", value, OwnsTextures);
            }
        }

        public IGLTexture PrefilterMap
        {
            get
            {
                return mShaderProgram.TextureSlots.First(s => s.TextureName == "prefilterMap").Texture;
            }
            set
            {
                mShaderProgram.FillTextureSlot("prefilterMap", value, OwnsTextures);
            }
        }

        protected PbrShaderProgramBase(GLShader vertexShader, GLShader fragmentShader, bool ownsTextures)
        {
            OwnsTextures = ownsTextures;

            mShaderProgram = new GLShaderProgram(vertexShader, fragmentShader);
            mShaderProgram.AddTextureSlot("irradianceMap", false);
            mShaderProgram.AddTextureSlot("prefilterMap", false);
            mShaderProgram.AddTextureSlot("brdfIntegrationMap", false);          
        }

        public void Activate()
        {
            if(mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if(mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        public void SetEnvironmentRotation(Matrix4 environmentRotation)
        {
            // The inverse of the given rotation is uploaded, so rotating the environment by 90
            // degrees about Y sends a rotation of -90 degrees.
            mShaderProgram.SetMat4("envRotation", environmentRotation.Inverted());
        }

        public void SetModelToWorldMatrix(Matrix4 modelToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorld", modelToWorldMatrix);

            // Normals use the inverse transpose of the model matrix so they stay perpendicular to
            // surfaces under non-uniform scale. For a scale of (2, 1, 1) the normal matrix scales
            // x by 0.5, and for a pure rotation it equals the model matrix.
            var normalModelToWorldMatrix = modelToWorldMatrix.Inverted();
            normalModelToWorldMatrix.Transpose();

            mShaderProgram.SetMat4("normalModelToWorld", normalModelToWorldMatrix);
        }

        public void SetMaterial(IMaterial material)
        { 
            // A material that is not an IGLPbrMaterial makes this cast throw InvalidCastException.
            SetMaterial((IGLPbrMaterial)material);
        }

        public void SetCamera(ICamera camera)
        {
            SetProjectionMatrix(camera.ProjectionMatrix);
            SetCameraPostion(camera.Position);
            SetWorldToCameraMatrix(camera.WorldToCameraMatrix);
        }

        public void SetLights(IReadOnlyList<PbrLight> lights)
        {            
            // The count is sent first, and then each light fills index i of four parallel arrays;
            // an empty list sends a count of 0 and no array elements.
            mShaderProgram.SetInt("lightsCount", lights.Count);

            for (int i = 0; i < lights.Count; ++i)
            {
                PbrLight light = lights[i];

                mShaderProgram.SetArrayElementVec3("lightPositions", i, light.Position);
                mShaderProgram.SetArrayElementFloat("lightAttenuations", i, light.Attenuation);
                mShaderProgram.SetArrayElementVec3("lightColors", i, light.DiffuseColor.ToVector3());                
                mShaderProgram.SetArrayElementFloat("lightIntensities", i, light.Intensity);
            }
        }

        protected void SetCameraPostion(Vector3 cameraPosition)
        {
            mShaderProgram.SetVec3("cameraPosition", cameraPosition);
        }

        protected void SetProjectionMatrix(Matrix4 projection)
        {
            mShaderProgram.SetMat4("projection", projection);
        }

        protected void SetWorldToCameraMatrix(Matrix4 worldToCameraMatrix)
        {
            mShaderProgram.SetMat4("worldToView", worldToCameraMatrix);
        }

        void SetUseIBL(bool value)
        {
            mShaderProgram.SetBool("useIBL", value);
        }

        void SetHeightMapScale(float scale)
        {
            mShaderProgram.SetFloat("heightScale", scale);
        }

        public void Dispose()
        {
            if(mShaderProgram != null)
            {
                mShaderProgram.Dispose();
            }
        }
    }
}
