using System;
using System.IO;
using Connecter.Components.Properties;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Shader program that implements the phong lighting model
    /// </summary>
    internal class PhongShaderProgram : IDisposable
    {
        /// <summary>
        /// Opengl shader program
        /// </summary>
        private GLShaderProgram mShaderProgram;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhongShaderProgram"/> class.
        /// </summary>
        public PhongShaderProgram()
        {
            try
            {
                // Shader sources come from embedded resource bytes. FromStreams has to read both
                // streams fully before these using blocks close them.
                using (var vertexShaderStream = new MemoryStream(Resources.PhongGlslVertexShader))
                {
                    using (var fragmentShaderStream = new MemoryStream(Resources.PhongGlslFragmentShader))
                    {
                        mShaderProgram = GLShaderProgram.FromStreams(vertexShaderStream, fragmentShaderStream);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets flat shading.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [use flat shading].</param>
        public void SetUseFlatShading(bool value)
        {
            // Flat and smooth shading are switched inside one program through this uniform, so no
            // program swap is needed.
            this.mShaderProgram.SetBool("useFlatShading", value);
        }

        /// <summary>
        /// Sets the material.
        /// </summary>
        /// <param name="material">The material.</param>
        public void SetMaterial(GLMaterial material)
        {
            // Each texture unit must equal the integer written to its sampler uniform: Texture0
            // pairs with 0, Texture1 with 1, and so on. A slot without a texture leaves its unit
            // and sampler uniform as they were.
            this.SetTexture(material, GLMaterialTextureSlotType.Diffuse, TextureUnit.Texture0, 0);
            this.SetTexture(material, GLMaterialTextureSlotType.Specular, TextureUnit.Texture1, 1);
            this.SetTexture(material, GLMaterialTextureSlotType.Emissive, TextureUnit.Texture2, 2);
            this.SetTexture(material, GLMaterialTextureSlotType.Ambient, TextureUnit.Texture3, 3);
            this.mShaderProgram.SetFloat("material.shininess", material.Shininess.Value);
        }

        /// <summary>
        /// Sets the camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public void SetCamera(ICamera camera)
        {
            mShaderProgram.SetMat4("projectionMatrix", camera.ProjectionMatrix);
            mShaderProgram.SetMat4("worldToViewMatrix", camera.WorldToCameraMatrix);
        }

        /// <summary>
        /// Sets the light.
        /// </summary>
        /// <param name="light">The light.</param>
        public void SetLight(ILight light)
        {
            // The light position is moved into world space here, so the shader gets it in the same
            // space as geometry after modelToWorldMatrix.
            mShaderProgram.SetVec3("light.position", light.LocalToWorldMatrix.Transform(light.Position));
            // Colours go to vec3 uniforms, so only three components reach the shader and alpha is
            // not passed.
            mShaderProgram.SetVec3("light.ambientColor", light.ColorAmbient.ToVector3());
            mShaderProgram.SetVec3("light.specularColor", light.ColorSpecular.ToVector3());
            mShaderProgram.SetVec3("light.diffuseColor", light.ColorDiffuse.ToVector3());
        }

        /// <summary>
        /// Sets the local to world matrix.
        /// </summary>
        /// <param name="localToWorldMatrix">The local to world matrix.</param>
        public void SetLocalToWorldMatrix(Matrix4 localToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorldMatrix", localToWorldMatrix);
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void Activate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Activate();
            }
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public void Deactivate()
        {
            if (mShaderProgram != null)
            {
                mShaderProgram.Deactivate();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            mShaderProgram.Dispose();
        }

        /// <summary>
        /// Sets the texture.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="slotType">Type of the slot.</param>
        /// <param name="textureUnit">The texture unit.</param>
        /// <param name="location">The location.</param>
        private void SetTexture(GLMaterial material, GLMaterialTextureSlotType slotType, TextureUnit textureUnit, int location)
        {
            // Slot types other than the four listed are skipped here. They never reach
            // GetMaterialAttributeNameInShader, which throws for them.
            if (SupportsSlot(slotType))
            {
                var texture = material.GetSlot(slotType);
                if (texture != null)
                {
                    texture.Texture.Activate(textureUnit);
                    // The uniform holds the texture unit number, not a texture handle.
                    this.mShaderProgram.SetInt(GetMaterialAttributeNameInShader(slotType), location);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified slot type is supported.
        /// </summary>
        /// <param name="slotType">Type of the slot.</param>
        /// <returns><c>true</c> if [supports slot]; otherwise, <c>false</c>.</returns>
        private bool SupportsSlot(GLMaterialTextureSlotType slotType)
        {
            // Must list the same slot types as GetMaterialAttributeNameInShader. A type added here
            // but not there makes SetMaterial throw NotSupportedException.
            switch (slotType)
            {
                case GLMaterialTextureSlotType.Diffuse:
                case GLMaterialTextureSlotType.Specular:
                case GLMaterialTextureSlotType.Ambient:
                case GLMaterialTextureSlotType.Emissive:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the name of the material attribute in shader.
        /// </summary>
        /// <param name="slotType">Type of the slot.</param>
        /// <returns>texture name for the shader</returns>
        /// <exception cref="System.NotSupportedException">Slot type is not suported</exception>
        private string GetMaterialAttributeNameInShader(GLMaterialTextureSlotType slotType)
        {
            switch (slotType)
            {
                case GLMaterialTextureSlotType.Diffuse:
                    // These strings must match the uniform names declared in the Phong shader
                    // resources.
                    return "material.diffuseColor";
                case GLMaterialTextureSlotType.Specular:
                    return "material.specularColor";
                case GLMaterialTextureSlotType.Ambient:
                    return "material.ambientColor";
                case GLMaterialTextureSlotType.Emissive:
                    return "material.emissiveColor";
                default:
                    throw new System.NotSupportedException("Slot type is not suported");
            }
        }
    }
}
