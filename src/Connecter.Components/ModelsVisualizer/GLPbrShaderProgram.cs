/*
 * Wraps a GL shader program compiled from vertex and fragment shader sources embedded as
 * resources, and exposes typed setters that bind textures to fixed texture units and write the
 * matching uniforms. ForSceneSettings and ForSceneSettingsAsync compile the shaders, activate the
 * program and set a default height scale. After that the caller feeds in the camera, lights,
 * environment maps, model matrix and a material. Units 0 to 6 hold material maps and units 7 to 9
 * hold the image-based lighting maps, so setting a material never rebinds the lighting maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL;
using System.Threading.Tasks;
using System.IO;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GLPbrShaderProgram : IDisposable
    {
        /// <summary>
        /// Created once in the constructor; every setter and Activate, Deactivate and Dispose
        /// forward to it.
        /// </summary>
        private readonly GLShaderProgram mShaderProgram;



        /// <summary>
        /// Synchronous path: builds the program, then activates it and applies the default height
        /// scale before returning it.
        /// </summary>
        public static GLPbrShaderProgram ForSceneSettings(PBRSceneSettings sceneSettings)
        {
            var program = Create();

            InitializeShaderProgram(sceneSettings, program);

            return program;
        }

        /// <summary>
        /// Same steps as ForSceneSettings, except that shader loading is awaited.
        /// </summary>
        public static async Task<GLPbrShaderProgram> ForSceneSettingsAsync(PBRSceneSettings sceneSettings)
        {
            var program = await CreateAsync();

            InitializeShaderProgram(sceneSettings, program);

            return program;
        }

        private static void InitializeShaderProgram(PBRSceneSettings sceneSettings, GLPbrShaderProgram shaderProgram)
        {
            // Activation comes first, because in OpenGL a uniform write without a program argument
            // goes to the program currently in use.
            shaderProgram.Activate();

            // Fixed default height scale. Callers can replace it later through SetHeightMapScale.
            shaderProgram.SetHeightMapScale(0.015f);
        }

        /// <summary>
        /// Creates a new PBR shader.
        /// </summary>
        public static GLPbrShaderProgram Create()
        {
            // Both shader sources are byte arrays embedded in the assembly's resources, and the
            // streams are disposed once the shaders are built.
            using (var vertexStream = new MemoryStream(Components.Properties.Resources.VertextShader))
            {
                using (var fragmentStream = new MemoryStream(Components.Properties.Resources.FragmentShader))
                {
                    var vertexShader = GLShader.FromStream(vertexStream, ShaderType.VertexShader);
                    var fragmentShader = GLShader.FromStream(fragmentStream, ShaderType.FragmentShader);

                    // Nothing here activates the program or writes uniforms, so a caller using
                    // Create directly gets a program that is not active and has no height scale
                    // set.
                    return new GLPbrShaderProgram(vertexShader, fragmentShader);
                }
            }
        }


        public async static Task<GLPbrShaderProgram> CreateAsync()
        {
            using (var vertexStream = new MemoryStream(Components.Properties.Resources.VertextShader))
            using (var fragmentStream = new MemoryStream(Components.Properties.Resources.FragmentShader))
            {
                // The awaits resume on the caller's context, so the rest of this method, including
                // construction of the GLShaderProgram, runs there rather than on a thread-pool
                // thread.
                var vertexShader = await GLShader.FromStreamAsync(vertexStream, ShaderType.VertexShader);
                var fragmentShader = await GLShader.FromStreamAsync(fragmentStream, ShaderType.FragmentShader);

                return new GLPbrShaderProgram(vertexShader, fragmentShader);
            }
        }

        /// <summary>
        /// Private, so instances come only from Create or CreateAsync, which supply the compiled
        /// shaders.
        /// </summary>
        private GLPbrShaderProgram(GLShader vertexShader, GLShader fragmentShader)
        {
            this.mShaderProgram = new GLShaderProgram(vertexShader, fragmentShader);
        }

        public void Activate()
        {
            if (this.mShaderProgram != null)
            {
                this.mShaderProgram.Activate();
            }
        }

        public void Deactivate()
        {
            if (this.mShaderProgram != null)
            {
                this.mShaderProgram.Deactivate();
            }
        }

        public void SetUseIBL(bool value)
        {
            this.mShaderProgram.SetBool("useIBL", value);
        }

        public void SetHeightMapScale(float scale)
        {
            this.mShaderProgram.SetFloat("heightScale", scale);
        }

        /// <summary>
        /// Binds the material's textures according to its workflow, then points the sampler
        /// uniforms at their units and sets metallicWorkflow. A material type outside the two cases
        /// throws NotSupportedException before any texture is bound or uniform written.
        /// </summary>
        public void SetMaterial(IGLPbrMaterial material)
        {
            switch (material.Type)
            {
                case GLPbrMaterialType.MetallicRoughness:
                    this.ActivateMaps((IGLPbrMetallicRoughnessMaterial)material);
                    break;

                // Specular-glossiness maps reuse units 2 and 3 and the metallic and roughness
                // sampler names. The shader tells the two workflows apart only through the
                // metallicWorkflow flag.
                case GLPbrMaterialType.SpecularGlossiness:
                    this.ActivateMaps((IGLPbrSpecularGlossinessMaterial)material);
                    break;

                default:
                    throw new NotSupportedException("material type is not supported");
            }

            this.InitializeMapsInShader(material);
        }

        public void SetEnvironmentMap(GLTextureCubeMap map)
        {
            // Shares unit 7 and the irradianceMap uniform with SetIrradianceMap, so whichever of
            // the two is called last decides what unit 7 holds.
            map.Activate(TextureUnit.Texture7);
            this.mShaderProgram.SetInt("irradianceMap", 7);
        }

        public void SetIrradianceMap(GLTextureCubeMap map)
        {
            map.Activate(TextureUnit.Texture7);
            this.mShaderProgram.SetInt("irradianceMap", 7);
        }

        /// <summary>
        /// Units 8 and 9 sit next to unit 7, above the material's units 0 to 6.
        /// </summary>
        public void SetPrefilterMap(GLTextureCubeMap map)
        {
            map.Activate(TextureUnit.Texture8);
            this.mShaderProgram.SetInt("prefilterMap", 8);
        }

        public void SetBrdfIntegrationMap(GlTexture2D map)
        {
            map.Activate(TextureUnit.Texture9);
            this.mShaderProgram.SetInt("brdfIntegrationMap", 9);
        }

        /// <summary>
        /// Copies projection, position and world-to-view from the camera's current values. Call it
        /// again after the camera moves or its projection changes.
        /// </summary>
        public void SetCamera(ICamera camera)
        {
            this.SetProjectionMatrix(camera.ProjectionMatrix);
            this.SetCameraPostion(camera.Position);
            this.SetWorldToCameraMatrix(camera.WorldToCameraMatrix);
        }

        /// <summary>
        /// Writes the count, then fills the parallel position, attenuation and color arrays at the
        /// same index. With two lights, lightsCount becomes 2 and index 0 and 1 of each array are
        /// written. An empty list writes only a count of 0. Array elements past the count keep
        /// whatever values they held before.
        /// </summary>
        public void SetLights(IReadOnlyList<IGLPbrLight> lights)
        {
            this.mShaderProgram.SetInt("lightsCount", lights.Count);

            for (int i = 0; i < lights.Count; i++)
            {
                var light = lights[i];

                this.mShaderProgram.SetArrayElementVec3("lightPositions", i, light.Position);
                this.mShaderProgram.SetArrayElementFloat("lightAttenuations", i, light.Attenuation);
                this.mShaderProgram.SetArrayElementVec3("lightColors", i, light.DiffuseColor.ToVector3());
            }
        }

        public void SetEnvironmentRotation(Matrix4 environmentRotation)
        {
            // The shader receives the inverse, so a 30° rotation about Y arrives as a -30°
            // rotation.
            this.mShaderProgram.SetMat4("envRotation", environmentRotation.Inverted());
        }

        public void SetModelToWorldMatrix(Matrix4 modelToWorldMatrix)
        {
            this.mShaderProgram.SetMat4("modelToWorld", modelToWorldMatrix);
        }

        /// <summary>
        /// Runs after ActivateMaps and sets the listed sampler uniforms to unit numbers 0 through
        /// 6, whatever the workflow. metallicWorkflow is true only for MetallicRoughness.
        /// </summary>
        private void InitializeMapsInShader(IGLPbrMaterial material)
        {
            this.mShaderProgram.SetInt("albedoMap", 0);
            this.mShaderProgram.SetInt("normalMap", 1);
            this.mShaderProgram.SetInt("metallicMap", 2);
            this.mShaderProgram.SetInt("roughnessMap", 3);
            this.mShaderProgram.SetInt("aoMap", 4);
            this.mShaderProgram.SetInt("depthMap", 5);
            this.mShaderProgram.SetInt("opacityMap", 6);

            this.mShaderProgram.SetBool("metallicWorkflow", material.Type == GLPbrMaterialType.MetallicRoughness);
        }

        /// <summary>
        /// Metallic-roughness layout: base color on unit 0, metallic on unit 2, roughness on unit
        /// 3. The maps both workflows share are bound by ActivateCommonMaps.
        /// </summary>
        private void ActivateMaps(IGLPbrMetallicRoughnessMaterial material)
        {
            material.BaseColor.Activate(TextureUnit.Texture0);
            this.mShaderProgram.SetInt("albedoMap", 0);

            material.MetallicMap.Activate(TextureUnit.Texture2);
            this.mShaderProgram.SetInt("metallicMap", 2);

            material.RoughnessMap.Activate(TextureUnit.Texture3);
            this.mShaderProgram.SetInt("roughnessMap", 3);

            this.ActivateCommonMaps(material);
        }

        private void ActivateMaps(IGLPbrSpecularGlossinessMaterial material)
        {
            material.Diffuse.Activate(TextureUnit.Texture0);
            this.mShaderProgram.SetInt("albedoMap", 0);

            material.SpecularMap.Activate(TextureUnit.Texture2);
            this.mShaderProgram.SetInt("metallicMap", 2);

            material.GlossinessMap.Activate(TextureUnit.Texture3);
            this.mShaderProgram.SetInt("roughnessMap", 3);

            this.ActivateCommonMaps(material);
        }

        /// <summary>
        /// Reads the normal, ambient occlusion, height and opacity textures through GetTexture and
        /// binds them to units 1, 4, 5 and 6 for both workflows.
        /// </summary>
        private void ActivateCommonMaps(IGLPbrMaterial material)
        {
            material.GetTexture(GLPbrTextureSlotType.Normal).Activate(TextureUnit.Texture1);
            this.mShaderProgram.SetInt("normalMap", 1);

            material.GetTexture(GLPbrTextureSlotType.AmbientOcclusion).Activate(TextureUnit.Texture4);
            this.mShaderProgram.SetInt("ao", 4);

            material.GetTexture(GLPbrTextureSlotType.Height).Activate(TextureUnit.Texture5);
            this.mShaderProgram.SetInt("heightMap", 5);

            material.GetTexture(GLPbrTextureSlotType.Opacity).Activate(TextureUnit.Texture6);
            this.mShaderProgram.SetInt("opacityMap", 6);
        }

        private void SetWorldToCameraMatrix(Matrix4 worldToCameraMatrix)
        {
            this.mShaderProgram.SetMat4("worldToView", worldToCameraMatrix);
        }

        private void SetProjectionMatrix(Matrix4 projection)
        {
            this.mShaderProgram.SetMat4("projection", projection);
        }


        private void SetCameraPostion(Vector3 cameraPosition)
        {
            this.mShaderProgram.SetVec3("cameraPosition", cameraPosition);
        }

        public void Dispose()
        {
            if (this.mShaderProgram != null)
            {
                this.mShaderProgram.Dispose();
            }
        }
    }
}
