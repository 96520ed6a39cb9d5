/*
 * Wraps three GLSL programs loaded from embedded resource pairs: a Phong program with material
 * texture slots plus light and camera uniforms, a single-texture program, and a solid-color
 * program. Each wrapper creates its GLShaderProgram in the constructor and sends values as
 * uniforms by name, so every name string here must match the shader source. The Phong program
 * derives texture uniform names from slot types and pairs them with material textures by the same
 * rule. Its light position comes from the matrix the light controller writes.
 */
using System;
using System.IO;
using System.Linq;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Attribute locations of standard vertex attributes.
    /// </summary>
    /// <remarks>
    /// These attributes should be used in all shaders for better compliance across shaders.
    /// In almost all shaders attributes that are not provided shouldn't be neccessary and will be ignored.
    /// </remarks>
    internal class CommonShaderAttributeLocations
    {
        /// <summary>
        /// Constant attribute indices 0 to 3 that vertex data and shaders must agree on.
        /// </summary>
        public const int Position = 0;
        public const int Normal = 1;
        public const int TexCoords = 2;
        public const int Colors = 3;
    }

    internal class PhongShaderProgram : IDisposable
    {
        /// <summary>
        /// Sent as material.heightScale on every SetMaterial call; nothing here changes it.
        /// </summary>
        private const float DefaultHeightScale = 0.015f;

        private GLShaderProgram mShaderProgram;

        public System.Collections.Generic.IEnumerable<GLMaterialTextureSlotType> SupportedTextureSlots
        {
            get { return mSupportedTextureSlots; }
        }

        /// <summary>
        /// Six slot types; the constructor registers one shader texture slot per entry, and
        /// SetMaterial fills only these registered slots.
        /// </summary>
        private GLMaterialTextureSlotType[] mSupportedTextureSlots =
        new GLMaterialTextureSlotType[]
        {
            GLMaterialTextureSlotType.Diffuse,
            GLMaterialTextureSlotType.Specular,
            GLMaterialTextureSlotType.Ambient,
            GLMaterialTextureSlotType.Emissive,
            GLMaterialTextureSlotType.Normal,
            GLMaterialTextureSlotType.Height
        };

        public PhongShaderProgram()
        {
            try
            {
                using (var vertexShaderStream = new MemoryStream(Properties.Resources.PhongGlslVertexShader))
                using (var fragmentShaderStream = new MemoryStream(Properties.Resources.PhongGlslFragmentShader))
                {
                    mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                }

                foreach (var slot in mSupportedTextureSlots)
                {
                    // Slot names follow the pattern material.{type}Map; for example, Diffuse
                    // becomes material.diffuseMap and Emissive becomes material.emissiveMap.
                    mShaderProgram.AddTextureSlot(GetMaterialAttributeNameInShader(slot), false);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetUseFlatShading(bool value)
        {
            mShaderProgram.SetBool("useFlatShading", value);
        }

        public void SetMaterial(GLMaterial material, bool hasTexCoords, bool hasVertexColors = false)
        {
            // set texture map slots
            foreach (var slot in mShaderProgram.TextureSlots)
            {
                // A shader slot with no material texture of the matching type is not refilled by
                // this call.
                var materialSlot = GetMaterialSlotForShaderSlot(material, slot);
                if (materialSlot != null)
                {
                    slot.FillSlot(materialSlot.Texture, false);
                }
            }
            mShaderProgram.SetFloat("material.shininess", material.Shininess.Value);
            mShaderProgram.SetFloat("material.opacity", material.GetOpacity());
            // These flags come straight from the material's own slots, independent of which shader
            // slots were filled above.
            mShaderProgram.SetBool("material.hasNormalMap", material.TextureSlots.Any(s => s.Type == GLMaterialTextureSlotType.Normal));
            mShaderProgram.SetBool("material.hasHeightMap", material.TextureSlots.Any(s => s.Type == GLMaterialTextureSlotType.Height));
            mShaderProgram.SetFloat("material.heightScale", DefaultHeightScale);

            mShaderProgram.SetBool("hasTexCoords", hasTexCoords);
            mShaderProgram.SetBool("hasColors", hasVertexColors);
            mShaderProgram.ActivateTextures();
        }

        public void SetCamera(ICamera camera)
        {
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
            mShaderProgram.SetVec3("cameraPosition", camera.Position);
        }

        public void SetLight(ILight light)
        {
            // The light's Position is transformed by its LocalToWorldMatrix, so the rotation the
            // light controller writes there moves the lit position.
            mShaderProgram.SetVec3("light.position", light.LocalToWorldMatrix.Transform(light.Position));
            mShaderProgram.SetFloat("light.intensity", light.Intensity);
            mShaderProgram.SetVec3("light.ambientColor", light.ColorAmbient.ToVector3());
            mShaderProgram.SetVec3("light.specularColor", light.ColorSpecular.ToVector3());
            mShaderProgram.SetVec3("light.diffuseColor", light.ColorDiffuse.ToVector3());
        }

        public void SetModelToWorldMatrix(OpenTK.Matrix4 modelToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorldMatrix", modelToWorldMatrix);

            // Normals use the inverse transpose of the model matrix, which keeps them
            // perpendicular to surfaces under non-uniform scaling; the plain model matrix would
            // skew them.
            var normalMatrix = modelToWorldMatrix.Inverted();
            normalMatrix.Transpose();

            mShaderProgram.SetMat4("normalModelToWorldMatrix", normalMatrix);
        }

        public void Activate()
        {
            // Activate and Deactivate do nothing if no program was created.
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        private string GetMapNameForSlot(GLMaterialTextureSlotType slotType)
        {
            // Lower-cases the whole enum name and appends Map; for example, Specular gives
            // specularMap.
            return $"{slotType.ToString().ToLower()}Map";
        }

        private string GetMaterialAttributeNameInShader(GLMaterialTextureSlotType slotType)
        {
            return $"material.{GetMapNameForSlot(slotType)}";
        }

        private IGLMaterialTextureSlot GetMaterialSlotForShaderSlot(GLMaterial material, GLShaderTextureSlot slot)
        {
            // Returns the first material slot whose derived uniform name matches the shader slot's
            // texture name, or null when none does.
            return material.TextureSlots.FirstOrDefault(s => StringMatcher.ExactMatch(slot.TextureName, GetMaterialAttributeNameInShader(s.Type)));
        }

        public void Dispose()
        {
            mShaderProgram.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    internal class SingleTextureShaderProgram : ISingleTextureShader
    {
        private GLShaderProgram mShaderProgram;

        public SingleTextureShaderProgram()
        {
            try
            {
                using (var vertexShaderStream = new MemoryStream(Properties.Resources.SingleTextureVertexShader))
                using (var fragmentShaderStream = new MemoryStream(Properties.Resources.SingleTextureFragmentShader))
                {
                    mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Activate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        public void SetCamera(ICamera camera)
        {
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        public void SetTexture(GlTexture2D texture)
        {
            // Texture unit 15 and the sampler value 15 set next must stay equal, or the shader
            // samples a different unit.
            texture.Activate(OpenTK.Graphics.OpenGL.TextureUnit.Texture15);
            mShaderProgram.SetInt("tex", 15);
        }

        public void SetModelToWorldMatrix(OpenTK.Matrix4 modelToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorldMatrix", modelToWorldMatrix);
        }

        /// <summary>
        /// Calls through ICommonShaderProgram for texture coordinates and material do nothing in
        /// this program.
        /// </summary>
        void ICommonShaderProgram.SetHasTexCoords(bool hasTexCoords)
        {
        }

        void ICommonShaderProgram.SetMaterial(Sybelio.Graphics.IMaterial material)
        {
        }
        #region IDisposable Support

        public void Dispose()
        {
            mShaderProgram.Dispose();
        }
        #endregion
    }

    internal class SolidColorShaderProgram : IDisposable
    {
        private GLShaderProgram mShaderProgram;

        public SolidColorShaderProgram()
        {
            try
            {
                using (var vertexShaderStream = new MemoryStream(Properties.Resources.SolidColorVertexShader))
                using (var fragmentShaderStream = new MemoryStream(Properties.Resources.SolidColorFragmentShader))
                {
                    mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetCamera(ICamera camera)
        {
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        public void SetColor(OpenTK.Graphics.Color4 color)
        {
            // Only three color components reach the vec3 uniform, so the alpha of the Color4 is
            // not passed.
            mShaderProgram.SetVec3("color", color.ToVector3());
        }

        public void SetLocalToWorldMatrix(OpenTK.Matrix4 localToWorldMatrix)
        {
            // Despite the method name, the value goes to the shader's modelToWorldMatrix uniform,
            // the same name the other programs use.
            mShaderProgram.SetMat4("modelToWorldMatrix", localToWorldMatrix);
        }

        public void Activate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }


        public void Dispose()
        {
            mShaderProgram.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
