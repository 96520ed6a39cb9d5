/*
 * Wraps one linked vertex and fragment shader program, compiled from embedded GLSL resources, and
 * exposes typed setters that push camera, light, material and image-based-lighting data into its
 * uniforms. Instances come from Create or CreateAsync, or from the ForSceneSettings variants,
 * which also activate the program and write a fixed depth scale. Texture setters follow a fixed
 * unit layout: units 0 to 6 carry material maps and units 7 to 9 carry the image-based-lighting
 * maps. SetMaterial binds textures first and then writes every sampler index and the workflow
 * flag.
 */
using OpenTK;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using Connecter.Models.Components.Properties;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Model.ModelsVisualizer
{
    internal class GLPbrShaderProgram : IDisposable
    {
        /// <summary>
        /// Linked GL program that every setter forwards to; Dispose releases it.
        /// </summary>
        private readonly GLShaderProgram mShaderProgram;

        /// <summary>
        /// Synchronous path: compiles both shaders, then leaves the program activated with its
        /// depth scale already written.
        /// </summary>
        public static GLPbrShaderProgram ForSceneSettings(PBRRenderingSettings sceneSettings)
        {
          GLPbrShaderProgram shader = Create();

          InitializeShaderProgram(sceneSettings, shader);

          return shader;
        }

        /// <summary>
        /// The program itself is built inside CreateAsync, whose ConfigureAwait(false) awaits mean
        /// its construction may run on a thread-pool thread rather than the calling thread.
        /// </summary>
        public static async Task<GLPbrShaderProgram> ForSceneSettingsAsync(PBRRenderingSettings sceneSettings)
        {
           GLPbrShaderProgram shader = await CreateAsync();

            InitializeShaderProgram(sceneSettings, shader);

            return shader;
        }

        /// <summary>
        /// The program is activated before its first uniform write; the depth scale written here is
        /// fixed at 0.01.
        /// </summary>
        private static void InitializeShaderProgram(PBRRenderingSettings sceneSettings, GLPbrShaderProgram shaderProgram)
        {
            shaderProgram.Activate();
            shaderProgram.SetDepthMapScale(0.01f);
        }

        /// <summary>
        /// The using blocks dispose both streams as soon as FromStream returns, so each shader
        /// source must be fully read during that call.
        /// </summary>
        public static GLPbrShaderProgram Create()
        {
          using (MemoryStream vertexStream = new MemoryStream(Resources.VertextShader))
          using (MemoryStream fragmentStream = new MemoryStream(Resources.FragmentShader))
          {
                var vertexShader = GLShader.FromStream(vertexStream, ShaderType.VertexShader);
                var fragmentShader = GLShader.FromStream(fragmentStream, ShaderType.FragmentShader);
              return new GLPbrShaderProgram(vertexShader, fragmentShader);
          }
        }

        /// <summary>
        /// The streams stay open across both awaits because the using blocks span them; after each
        /// await the code, including the program construction, may continue on a thread-pool
        /// thread.
        /// </summary>
        public static async Task<GLPbrShaderProgram> CreateAsync()
        {
            using (MemoryStream vertexStream = new MemoryStream(Resources.VertextShader))
            using (MemoryStream fragmentStream = new MemoryStream(Resources.FragmentShader))
            {
                var vertexShader = await GLShader.FromStreamAsync(vertexStream, ShaderType.VertexShader).ConfigureAwait(false);
                var fragmentShader = await GLShader.FromStreamAsync(fragmentStream, ShaderType.FragmentShader).ConfigureAwait(false);
                return new GLPbrShaderProgram(vertexShader, fragmentShader);
            }
        }

        /// <summary>
        /// Links the two compiled shaders into one program; Create and CreateAsync are the only
        /// callers.
        /// </summary>
        private GLPbrShaderProgram(GLShader vertexShader, GLShader fragmentShader)
        {
            mShaderProgram = new GLShaderProgram(vertexShader, fragmentShader);
        }

        public void Activate()
        {
            mShaderProgram?.Activate();
        }

        public void Deactivate()
        {
            mShaderProgram?.Deactivate();
        }

        /// <summary>
        /// Sets the useIBL boolean uniform that the shader receives.
        /// </summary>
        public void SetUseIBL(bool value)
        {
            mShaderProgram.SetBool("useIBL", value);
        }

        public void SetDepthMapScale(float scale)
        {
            mShaderProgram.SetFloat("depthScale", scale);
        }

        /// <summary>
        /// An unsupported Type throws NotSupportedException before any texture is bound; a Type
        /// that does not match the object's interface makes the cast throw InvalidCastException
        /// instead.
        /// </summary>
        public void SetMaterial(IGLPbrMaterial material)
        {
            switch (material.Type)
            {
                case GLPbrMaterialType.MetallicRoghnes:
                    ActivateMaps((IGLPbrMetallicRoughnessMaterial)material);
                    break;
                case GLPbrMaterialType.SpecularGlossiness:
                    ActivateMaps((IGLPbrSpecularGlossinessMaterial)material);
                    break;
                default:
                    throw new NotSupportedException("material type is not supported");
            }

            // Runs after the maps are bound and writes the sampler indices again, together with
            // the flag telling the shader how to read units 2 and 3.
            InitializeMapsInShader(material);
        }

        public void SetEnvironmentMap(GLTextureCubeMap map)
        {
            map.Activate(TextureUnit.Texture7);
            mShaderProgram.SetInt("irradianceMap", 7);
        }

        /// <summary>
        /// Units 7 to 9 lie above the material units 0 to 6, so switching materials never unbinds
        /// the lighting maps.
        /// </summary>
        public void SetIrradianceMap(GLTextureCubeMap map)
        {
            map.Activate(TextureUnit.Texture7);
            mShaderProgram.SetInt("irradianceMap", 7);
        }

        public void SetPrefilterMap(GLTextureCubeMap map)
        {
            map.Activate(TextureUnit.Texture8);
            mShaderProgram.SetInt("prefilterMap", 8);
        }

        public void SetBrdfIntegrationMap(GlTexture2D map)
        {
            map.Activate(TextureUnit.Texture9);
            mShaderProgram.SetInt("brdfIntegrationMap", 9);
        }

        /// <summary>
        /// Writes projection, camera position and world-to-view matrix in a single call, so all
        /// three always come from the same camera.
        /// </summary>
        public void SetCamera(IGLPbrCamera camera)
        {
            SetProjectionMatrix(camera.ProjectionMatrix);
            SetCameraPostion(camera.Position);
            SetWorldToCameraMatrix(camera.WorldToCameraMatrix);
        }

        /// <summary>
        /// The count is written first, then light i goes to index i of three parallel uniform
        /// arrays; an empty list writes lightsCount = 0 and no array elements.
        /// </summary>
        public void SetLights(IReadOnlyList<IGLPbrLight> lights)
        {
            mShaderProgram.SetInt("lightsCount", lights.Count);
            for (int i = 0; i < lights.Count; ++i)
            {
                var light = lights[i];
                mShaderProgram.SetArrayElementVec3("lightPositions", i, light.Position);
                mShaderProgram.SetArrayElementFloat("lightAttenuations", i, light.Attenuation);
                mShaderProgram.SetArrayElementVec3("lightColors", i, light.DiffuseColor.ToVector3());
            }
        }

        /// <summary>
        /// The inverse is uploaded: passing a rotation of +30 degrees about Y hands the shader a
        /// -30-degree rotation, which for a pure rotation equals the transpose.
        /// </summary>
        public void SetEnvironmentRotation(Matrix4 environmentRotation)
        {
            mShaderProgram.SetMat4("envRotation", environmentRotation.Inverted());
        }

        public void SetModelToWorldMatrix(Matrix4 modelToWorldMatrix)
        {
            mShaderProgram.SetMat4("modelToWorld", modelToWorldMatrix);
        }

        private void InitializeMapsInShader(IGLPbrMaterial material)
        {
            mShaderProgram.SetInt("albedoMap", 0);
            mShaderProgram.SetInt("normalMap", 1);
            mShaderProgram.SetInt("metallicMap", 2);
            mShaderProgram.SetInt("roughnessMap", 3);
            mShaderProgram.SetInt("aoMap", 4);
            mShaderProgram.SetInt("depthMap", 5);
            mShaderProgram.SetInt("opacityMap", 6);
            // True only for metallic-roughness materials, so the shader can tell whether units 2
            // and 3 hold metallic/roughness or specular/glossiness data.
            mShaderProgram.SetBool("metallicWorkflow", material.Type == GLPbrMaterialType.MetallicRoghnes);
        }

        private void ActivateMaps(IGLPbrMetallicRoughnessMaterial material)
        {
            material.BaseColor.Activate(TextureUnit.Texture0);
            mShaderProgram.SetInt("albedoMap", 0);

            material.MetallicMap.Activate(TextureUnit.Texture2);
            mShaderProgram.SetInt("metallicMap", 2);

            material.RoughnessMap.Activate(TextureUnit.Texture3);
            mShaderProgram.SetInt("roughnessMap", 3);

            ActivateCommonMaps(material);
        }

        /// <summary>
        /// Specular and glossiness textures reuse the metallicMap and roughnessMap samplers on
        /// units 2 and 3; the shader tells the workflows apart through metallicWorkflow.
        /// </summary>
        private void ActivateMaps(IGLPbrSpecularGlossinessMaterial material)
        {
            material.Diffuse.Activate(TextureUnit.Texture0);
            mShaderProgram.SetInt("albedoMap", 0);

            material.SpecularMap.Activate(TextureUnit.Texture2);
            mShaderProgram.SetInt("metallicMap", 2);

            material.GlossinessMap.Activate(TextureUnit.Texture3);
            mShaderProgram.SetInt("roughnessMap", 3);

            ActivateCommonMaps(material);
        }

        /// <summary>
        /// GetTexture results are dereferenced directly, so each of these four slots must return a
        /// texture object even when the material lacks that map, or a NullReferenceException
        /// follows.
        /// </summary>
        private void ActivateCommonMaps(IGLPbrMaterial material)
        {
            material.GetTexture(GLPbrTextureSlotType.NormalMap).Activate(TextureUnit.Texture1);
            mShaderProgram.SetInt("normalMap", 1);

            material.GetTexture(GLPbrTextureSlotType.Emissive).Activate(TextureUnit.Texture4);
            mShaderProgram.SetInt("ao", 4);

            material.GetTexture(GLPbrTextureSlotType.Height).Activate(TextureUnit.Texture5);
            mShaderProgram.SetInt("depthMap", 5);

            material.GetTexture(GLPbrTextureSlotType.Opacity).Activate(TextureUnit.Texture6);
            mShaderProgram.SetInt("opacityMap", 6);
        }

        private void SetWorldToCameraMatrix(Matrix4 worldToCameraMatrix)
        {
            mShaderProgram.SetMat4("worldToView", worldToCameraMatrix);
        }

        private void SetProjectionMatrix(Matrix4 projection)
        {
            mShaderProgram.SetMat4("projection", projection);
        }

        private void SetCameraPostion(Vector3 cameraPosition)
        {
            mShaderProgram.SetVec3("cameraPosition", cameraPosition);
        }

        /// <summary>
        /// The wrapped program is the only resource this class owns.
        /// </summary>
        public void Dispose()
        {
            mShaderProgram?.Dispose();
        }
    }
}
