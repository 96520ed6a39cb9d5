using Assimp;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// A representation of a scene in ModelsVisualizer
    /// </summary>
    internal class MVScene : IScene, IDisposable
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets the scene file path.</summary>
        public FilePath SceneFilePath { get; private set; }

        /// <summary>Gets the assimp scene.</summary>
        public global::Assimp.Scene AssimpScene { get; private set; }

        /// <summary>Gets the main light.</summary>
        public ILight MainLight { get; private set; }

        /// <summary>Gets or sets the camera.</summary>
        public ICamera Camera { get; set; }

        private GeometryNode mRootGeometryNode;

        /// <summary>Gets or sets the root geometry node.</summary>
        public GeometryNode RootGeometryNode
        {
            get { return mRootGeometryNode; }
            set
            {
                mRootGeometryNode = value;
                // RootNodes always mirrors the root as a one-item array. Assigning null gives an
                // array holding null, which Dispose then iterates.
                RootNodes = new[] { RootGeometryNode };
            }
        }

        /// <summary>Gets or sets the root skeletal node.</summary>
        public SkeletalNode RootSkeletalNode { get; set; }

        /// <summary>Gets the animations.</summary>
        public IReadOnlyList<global::Assimp.Animation> Animations { get { return AssimpScene.Animations; } }

        /// <summary>Gets the bounding box of the scene.</summary>
        /// <value>The bounding box of the scene.</value>
        public Sybelio.Graphics.AxisAlignedBoundingBox BoundingBox { get { return AssimpScene.GetSceneBoundingBox(); } }

        /// <summary>Gets the lights.</summary>
        public IReadOnlyList<ILight> Lights { get; private set; }

        /// <summary>Gets the root scene nodes.</summary>
        public IEnumerable<ISceneNode> RootNodes { get; private set; }

        public MVScene(FilePath filePath, global::Assimp.Scene assimpScene, ICamera camera, ILight light)
        {
            SceneFilePath = filePath;
            AssimpScene = assimpScene;
            Camera = camera;
            ChangeMainLight(light);
            // RootNodes stays empty until RootGeometryNode is set, so disposing before that
            // disposes no nodes.
            RootNodes = Enumerable.Empty<ISceneNode>();
        }

        /// <summary>
        /// Lights always holds exactly the main light, and each call replaces both.
        /// </summary>
        public void ChangeMainLight(ILight light)
        {
            MainLight = light;
            Lights = new[] { MainLight };
        }

        public void DisableAdditionaLights()
        {
        }

        public void Dispose()
        {
            // Animations and BoundingBox read AssimpScene on each access, so after this they
            // reflect the cleared scene.
            AssimpScene.Clear();
            foreach (var node in RootNodes) {
                node.Dispose();
            }
        }
    }
}
