/*
 * Builds the scenes and shader programs the PBR viewer starts from, then sets up how those scenes
 * are rendered and viewed. A default scene is either a sphere or cube built in code with the PBR
 * shader's attribute locations, or the shaderball model loaded through
 * LoadSceneFromExternalGeometryAction and then given a camera, a light and a name. AssignRenderers
 * gives each node a renderer that matches the scene's concrete type. The initial yaw and pitch
 * depend on whether the scene is a built-in PBRScene, the named shaderball or another model.
 */
using Connecter.Components.ModelsVisualizer.Assimp;
using Connecter.Components.ModelsVisualizer.Gltf;
using Connecter.Model;
using sybelio.IO;
using Sybelio.OpenGL.PBR;
using Sybelio.OpenGL.Shapes;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Provides the method to inizialize a PBR scene
    /// </summary>
    internal static class SceneInitializer
    {
        /// <summary>
        /// Set as the shaderball scene's name so that GetInitialYaw and GetInitialPitch can tell it
        /// apart from other loaded models.
        /// </summary>
        public const string ConnecterShaderBallSceneName = "PBRScene";

        #region Class methods public
        /// <summary>
        /// Unknown geometry types fall back to the sphere. In this overload renderers are assigned
        /// only in the shaderball branch, whereas the other overload also assigns them for its
        /// sphere.
        /// </summary>
        public static IScene CreateDefaultPbrScene(
            IFileSystem fileSystem,
            IImagePreviewsGenerator imagePreviewsGenerator,
            PBRSceneSettings settings,
            Sybelio.Graphics.Viewport viewport,
            IGLPbrMaterial material,
            IGLPbrShaderProgram shaderProgram,
            BuildInGeometryType buildInGeometryType = BuildInGeometryType.Sphere
            )
        {
            IScene ret = null;
            LoadSceneFromExternalGeometryAction loadGeometryAction;
            switch (buildInGeometryType)
            {
                case BuildInGeometryType.Sphere:
                    ret = PBRScene.Create(
                        CreateGLSphere(settings),
                        settings: settings,
                        viewport: viewport
                        );
                    break;

                case BuildInGeometryType.Cube:
                    // The cube goes to the GLCube overload of PBRScene.Create.
                    ret = PBRScene.Create(
                        CreateGLCube(settings),
                        settings: settings,
                        viewport: viewport
                        );
                    break;

                case BuildInGeometryType.ConnecterShaderball:
                    // The shaderball is loaded like any external model, with the given material
                    // and the PBR shader's slots configuration.
                    loadGeometryAction = new LoadSceneFromExternalGeometryAction(
                        fileSystem: fileSystem,
                        imagePreviewsGenerator: imagePreviewsGenerator,
                        prms: new LoadSceneFromExternalGeometryActionParms(
                            geometryFilePath: PBRDefaultRenderingSettings.ConnecterShaderballGeometryFilePath,
                            material: material,
                            viewport: viewport,
                            slotsConfiguration: PbrShaderAttributeLocations.SlotsConfiguration));
                    ret = loadGeometryAction.Execute().Scene;
                    AssignRenderers(ret, null, shaderProgram);
                    // The camera and light are derived from the bounding box of the loaded
                    // geometry, so they must be set after loading. This light replaces any light
                    // the action's Assimp path set.
                    ret.Camera = ShaderBallSceneInitializer.CreateCamera(viewport, ret.BoundingBox);
                    ret.ChangeMainLight(ShaderBallSceneInitializer.CreateLight(settings, ret.BoundingBox));
                    ret.Name = ConnecterShaderBallSceneName;
                    break;

                default:
                    ret = PBRScene.Create(
                        CreateGLSphere(settings),
                        settings: settings,
                        viewport: viewport
                        );
                    break;
            }
            // Every branch ends here; for the shaderball the action may already have applied the
            // same material once.
            ret.AssignMaterialToAllNodes(material);
            return ret;
        }

        /// <summary>
        /// Always builds the sphere and, unlike the overload above, assigns material and renderers
        /// itself without needing a file system.
        /// </summary>
        public static IScene CreateDefaultPbrScene(
            PBRSceneSettings settings,
            Sybelio.Graphics.Viewport viewport,
            IGLPbrMaterial material,
            IGLPbrShaderProgram shaderProgram)
        {
            PBRScene ret = PBRScene.Create(
                        CreateGLSphere(settings),
                        settings: settings,
                        viewport: viewport
                        );
            ret.AssignMaterialToAllNodes(material);
            AssignRenderers(ret, null, shaderProgram);
            return ret;
        }

        /// <summary>
        /// Uses the same arguments as CreateShaderProgramAsync, so change both together to keep the
        /// two programs alike.
        /// </summary>
        public static IGLPbrShaderProgram CreateShaderProgram()
        {
            return GLPbrShaderProgram.Create(false, 0.015f);
        }  
       
        public static ISingleTextureShader CreateSingleTextureShader()
        {
            return new SingleTextureShaderProgram();
        }

        public async static Task<IGLPbrShaderProgram> CreateShaderProgramAsync()
        {
            return await GLPbrShaderProgram.CreateAsync(false, 0.015f);

        }

        /// <summary>
        /// assigns a "regular" renderer to all nodes 
        /// </summary>
        public static void AssignRenderers(IScene scene, string rendererNodeID, ICommonShaderProgram shaderProgram)
        {
            // Dispatches on the concrete scene type, and a scene of any other type is left without
            // renderers.
            if (scene is GltfScene)
            {
                AssignGltfRenderers(scene, rendererNodeID, shaderProgram);
            }
            else if (scene is MVScene)
            {
                AssignAssimpRenderers(scene, rendererNodeID, shaderProgram);
            }
            else if (scene is PBRScene)
            {
                AssignPbrSceneRenderers(scene, rendererNodeID, shaderProgram);
            }
        }        

        /// <summary>
        /// The PBRScene check comes first, so a built-in scene gets 0 even if it carries the
        /// shaderball name. Degrees become radians: 30 × 2π/360 ≈ 0.5236 for the shaderball, and
        /// -60 gives ≈ -1.0472 for other models.
        /// </summary>
        public static double GetInitialYaw(IScene scene)
        {
            var isConnecterShaderBall = scene.HasName(ConnecterShaderBallSceneName);
            var ret = 0d;
            if(scene is PBRScene)
            {
                ret = 0d;
            }
            else if(isConnecterShaderBall)
            {
                ret = 30 * ((2 * Math.PI) / 360d);
            }
            else
            {
                ret = -60 * ((2 * Math.PI) / 360d);
            }
             
            return ret;
        }

        /// <summary>
        /// Uses the same order of checks as the yaw: 15° ≈ 0.2618 rad for the shaderball, 30° ≈
        /// 0.5236 rad for other models and 0 for a PBRScene.
        /// </summary>
        public static double GetInitialPitch(IScene scene)
        {
            var isConnecterShaderBall = scene.HasName(ConnecterShaderBallSceneName);
            var ret = 0d;
            if (scene is PBRScene)
            {
                ret = 0d;
            }
            else if (isConnecterShaderBall)
            {
                ret = 15 * ((2 * Math.PI) / 360d);
            }
            else
            {
                ret = 30 * ((2 * Math.PI) / 360d);
            }
            return ret;
        }

        #endregion //Class methods public

        #region Class methods private     

        /// <summary>
        /// Passes the PBR shader's attribute locations so that the sphere's position, normal,
        /// tangent, bitangent and texture-coordinate data sit where the shader program reads them.
        /// </summary>
        public static GLSphere CreateGLSphere(PBRSceneSettings settings)
        {

            var sphereRadius = settings.SphereRadius;
            var sphereSegmentCount = settings.SphereSegmentsCount;           

            var positionOffset = PbrShaderAttributeLocations.Position;
            var normalOffset = PbrShaderAttributeLocations.Normal;
            var uvOffset = PbrShaderAttributeLocations.TexCoords;
            var glSphere = GLSphere.WithVertexBuffer(
                                     sphereRadius,
                                     sphereSegmentCount,   
                                     positionOffset,
                                     normalOffset,
                                     PbrShaderAttributeLocations.Tangents,
                                     PbrShaderAttributeLocations.Bitangents,
                                     uvOffset);

            return glSphere;

        }

        public static GLCube CreateGLCube(PBRSceneSettings settings)
        {            
            var positionOffset = PbrShaderAttributeLocations.Position;
            var normalOffset = PbrShaderAttributeLocations.Normal;
            var uvOffset = PbrShaderAttributeLocations.TexCoords;
            // The cube gets no tangents or bitangents, and its size is the sphere radius times
            // 1.7, so a radius of 1 gives 1.7.
            var glCube = GLCube.WithVertexBuffer(settings.SphereRadius * 1.7f, positionOffset, normalOffset, uvOffset);

            return glCube;
        }

        private static void AssignGltfRenderers(IScene scene, string rendererNodeID, ICommonShaderProgram shaderProgram)
        {
            // The typed foreach casts each node, so a node that is not a GltfNode throws
            // InvalidCastException; every node's ActiveRenderer is replaced by a new renderer.
            foreach (GltfNode node in scene.EnumerateNodes())
            {
                node.ActiveRenderer = new GltfNodeRenderer(rendererNodeID, node, shaderProgram);
            }
        }

        private static void AssignAssimpRenderers(IScene scene, string rendererNodeID, ICommonShaderProgram shaderProgram)
        {
            // Follows the same pattern for Assimp scenes, where each node must be a GeometryNode.
            foreach (GeometryNode node in scene.EnumerateNodes())
            {
                node.ActiveRenderer = new PbrGeometryNodeRenderer(rendererNodeID, node, shaderProgram);
            }
        }

        private static void AssignPbrSceneRenderers(IScene scene, string rendererNodeID, ICommonShaderProgram shaderProgram)
        {
            // Follows the same pattern for built-in scenes, where each node must be a
            // PBRSceneGLShapeNode.
            foreach (PBRSceneGLShapeNode node in scene.EnumerateNodes())
            {
                node.ActiveRenderer = new GLShapeNodeRenderer(rendererNodeID, node, shaderProgram);
            }
        }
        #endregion //Class methods private
    }
}
