/*
 * Groups a loaded Assimp scene with its source file, camera, light and the root geometry and
 * skeletal nodes built from it. The roots, camera and light can be replaced from outside.
 * Animations come straight from the Assimp scene, and the bounding box is recomputed from it on
 * each read. Dispose clears the Assimp scene.
 */
using System;
using System.Collections.Generic;
using Assimp;
using Sybelio.Graphics;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	internal class MVScene : IDisposable
	{
		public FilePath SceneFilePath { get; private set; }
		public Scene AssimpScene { get; private set; }
		public ILight Light { get; set; }
		public ICamera Camera { get; set; }
		public GeometryNode RootGeometryNode { get; set; }
		public SkeletalNode RootSkeletalNode { get; set; }
		public IReadOnlyList<Animation> Animations { get { return AssimpScene.Animations; } }
		public AxisAlignedBoundingBox BoundingBox => AssimpScene.GetSceneBoundingBox();

		public MVScene(FilePath filePath, Scene assimpScene, ICamera camera, ILight light)
		{
			SceneFilePath = filePath;
			AssimpScene = assimpScene;
			Camera = camera;
			Light = light;
		}

		public void Dispose()
		{
			AssimpScene.Clear();
		}
	}
}
