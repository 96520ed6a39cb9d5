/*
 * Builds two trees from an Assimp scene: a skeleton that mirrors the scene hierarchy with each
 * mesh bone attached by name, and a geometry tree whose nodes hold the meshes they reference. Run
 * builds the skeleton first, and only when LoadSkeleton is set, because mesh vertex setup reads
 * RootSkeletalNode for bone weights. When the skeleton is skipped, that root stays null and
 * vertices get no weights. The cancellation token is checked throughout, so a cancelled load
 * throws OperationCanceledException part way through either tree.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System;
using System.Collections.Generic;
using Assimp;
using Connecter.Components.ModelsVisualizer.Assimp;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
	internal class AssimpNodesLoader
	{
		public SkeletalNode RootSkeletalNode { get; private set; }
		public GeometryNode RootGeometryNode { get; private set; }

		readonly Scene Scene;
		readonly AssimpSceneLoadOptions mLoadOptions;
		readonly CancellationToken mCancellation;

		public AssimpNodesLoader(Scene scene, AssimpSceneLoadOptions loadOptions, CancellationToken cancellation)
		{
			Scene = scene;
			mLoadOptions = loadOptions;
			mCancellation = cancellation;
		}

		public void Run()
		{
			LoadBones();
			LoadGeometry();
		}

		/// <summary>
		/// Task.Run also gets the token, so a token cancelled before the work starts yields a
		/// cancelled task without running either step.
		/// </summary>
		public Task RunAsync()
		{
			return Task.Run(() =>
			{
				Run();
			}, mCancellation);
		}

		void LoadBones()
		{
			if (!mLoadOptions.HasFlag(AssimpSceneLoadOptions.LoadSkeleton))
				return;

			RootSkeletalNode = new SkeletalNode(Scene.RootNode);
			LoadChildrenForSkeletalNode(RootSkeletalNode);

			// Keyed by bone name so that a bone shared by several meshes gets exactly one
			// BoneNode; later occurrences of the name are skipped.
			var bonesList = new Dictionary<string, BoneNode>();

			foreach (var mesh in Scene.Meshes)
			{
				mCancellation.ThrowIfCancellationRequested();
				foreach (var bone in mesh.Bones)
				{
					mCancellation.ThrowIfCancellationRequested();
					if (!bonesList.ContainsKey(bone.Name))
					{
						// The skeleton was built from the same scene nodes, so the bone is found
						// by name and the node and its BoneNode are linked both ways.
						var skeletalNodeForBone = RootSkeletalNode.FindByName(bone.Name);
						var boneNode = new BoneNode(bone, skeletalNodeForBone);
						skeletalNodeForBone.AssignBone(boneNode);
						bonesList.Add(bone.Name, boneNode);
					}
				}
			}

			// Indexed loop because scene nodes list their meshes by index, and that index is what
			// the check compares.
			for (int j = 0; j < Scene.Meshes.Count; j++)
			{
				mCancellation.ThrowIfCancellationRequested();
				var mesh = Scene.Meshes[j];
				foreach (var bone in mesh.Bones)
				{
					mCancellation.ThrowIfCancellationRequested();
					CheckIfNodeIsNecessaryForTransformations(mesh, j, bone);
				}
			}
		}

		void LoadGeometry()
		{
			// LoadMeshes on every node reads RootSkeletalNode, which LoadBones has already set or
			// left null.
			RootGeometryNode = CreateGeometryNode(Scene.RootNode, null);
			LoadChildrenForGeometryNode(RootGeometryNode);
		}

		GeometryNode CreateGeometryNode(Node sceneNode, GeometryNode parent)
		{
			var node = new GeometryNode(Scene, sceneNode, parent);

			if (sceneNode.HasMeshes)
				LoadMeshes(node);

			// Without AssignRenderer, ActiveRenderer is left as the GeometryNode set it.
			if (mLoadOptions.HasFlag(AssimpSceneLoadOptions.AssignRenderer))
				node.ActiveRenderer = new GeometryNodeSceneRenderer(node);

			return node;
		}

		void LoadMeshes(GeometryNode geometryNode)
		{
			// One ActorMesh per listed index, so a scene mesh referenced by two nodes gets two
			// ActorMesh objects with separate vertex lists.
			foreach (var meshIndex in geometryNode.SceneNode.MeshIndices)
			{
				var originalMesh = Scene.Meshes[meshIndex];
				var vertices = MeshVerticesInitializer.InitializeVertices(originalMesh, RootSkeletalNode);
				var actorMesh = new ActorMesh(geometryNode, originalMesh, vertices);
				geometryNode.AddMesh(actorMesh);
			}
		}

		void LoadChildrenForGeometryNode(GeometryNode geometryNode)
		{
			mCancellation.ThrowIfCancellationRequested();
			var node = geometryNode.SceneNode;
			// All children of one level are created and attached before recursing into them, so
			// recursion depth equals the depth of the scene tree.
			for (var i = 0; i < node.Children.Count; i++)
			{
				mCancellation.ThrowIfCancellationRequested();
				var childNode = node.Children[i];
				var childGeometryNode = CreateGeometryNode(childNode, geometryNode);
				geometryNode.AddChild(childGeometryNode);
			}
			for (int i = 0; i < geometryNode.Children.Count; i++)
				LoadChildrenForGeometryNode(geometryNode.Children[i]);
		}

		void LoadChildrenForSkeletalNode(SkeletalNode skeletalNode)
		{
			mCancellation.ThrowIfCancellationRequested();
			for (var i = 0; i < skeletalNode.SceneNode.ChildCount; i++)
			{
				mCancellation.ThrowIfCancellationRequested();
				var assimpNODE = skeletalNode.SceneNode.Children[i];
				skeletalNode.AddChildForSceneNode(assimpNODE);
			}
			// Recurses into the children AddChildForSceneNode just added, so the whole scene
			// hierarchy is mirrored.
			foreach (var cn in skeletalNode.Children)
				LoadChildrenForSkeletalNode(cn);
		}

		/// <summary>
		/// Marks each node that Ancestors() returns if neither it nor any of its direct children
		/// lists meshIndex. For example, an ancestor whose child lists mesh 2 is left alone when
		/// checking a bone of mesh 2. Flags are only ever set to true, so marks accumulate across
		/// all meshes and bones.
		/// </summary>
		void CheckIfNodeIsNecessaryForTransformations(Mesh mesh, int meshIndex, Bone bone)
		{
			var node = RootSkeletalNode.FindByName(bone.Name);
			foreach (var ancestorNode in node.Ancestors())
			{
				if (!ancestorNode.SceneNode.MeshIndices.Contains(meshIndex))
				{
					var anyChildrenContainsMesh = ancestorNode.Children.Any(p => p.SceneNode.MeshIndices.Contains(meshIndex));
					if (!anyChildrenContainsMesh)
						ancestorNode.IsNecessaryForTransformations = true;
				}
			}
		}
	}
}
