/*
 * Wraps one glTF node in the scene graph, keeping its index, metadata, owning scene and optional
 * mesh. Its local transform is fixed once at construction, from either a full matrix or separate
 * scale, rotation and translation. The animation channel is looked up by node index in the scene
 * on every read, and disposing the node also disposes its mesh.
 */
using System.Linq;
using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal class GltfNode : SceneNodeBase<GltfNode>
	{
		public GltfNodeMetadata Metadata { get; private set; }

		public GltfScene Scene { get; private set; }

		public GltfMesh Mesh { get; private set; }

		/// <summary>
		/// Returns the first channel across all animations whose NodeIndex equals this node's, or
		/// null when none targets it. The search reruns on each access.
		/// </summary>
		public GltfAnimationChannel AnimationChannel { get { return Scene.Animations.SelectMany(a => a.Channels).FirstOrDefault(c => c.NodeIndex == NodeIndex); } }

		public bool IsRoot
		{
			get { return Parent == null; }
		}

		public bool HasMesh
		{
			get { return Mesh != null; }
		}

		public int NodeIndex { get; private set; }

		public GltfNode(int nodeIndex, GltfNodeMetadata nodeMetadata, GltfScene scene, GltfMesh mesh)
		{
			NodeIndex = nodeIndex;
			Metadata = nodeMetadata;
			Scene = scene;
			Mesh = mesh;
			LocalToParentMatrix = GetLocalToParentMatrix(nodeMetadata);
		}

		/// <summary>
		/// Every chunk receives the same material instance, and a node without a mesh ignores the
		/// call.
		/// </summary>
		public override void AssignSingleMaterial(IMaterial material)
		{
			if (HasMesh)
			{
				foreach (var chunk in Mesh.Chunks)
				{
					chunk.Material = material;
				}
			}
		}

		/// <summary>
		/// A given 16-float matrix wins and the TRS fields are then ignored. Otherwise each present
		/// part multiplies into identity, and a missing part leaves it unchanged. Under OpenTK's
		/// row-vector convention, S * R * T applies scale, then rotation, then translation.
		/// Example: Translation [1,2,3] alone gives identity with Row3 = (1,2,3,1).
		/// </summary>
		private Matrix4 GetLocalToParentMatrix(GltfNodeMetadata nodeMetadata)
		{
			var localToParent = Matrix4.Identity;

			if (nodeMetadata.Matrix != null)
			{
				var matrix = nodeMetadata.Matrix;
				// Consecutive groups of four become rows. glTF's column-major layout places
				// translation at elements 12 to 14, which lands in Row3, where OpenTK expects it.
				localToParent = new Matrix4(
					new Vector4(matrix[0], matrix[1], matrix[2], matrix[3]),
					new Vector4(matrix[4], matrix[5], matrix[6], matrix[7]),
					new Vector4(matrix[8], matrix[9], matrix[10], matrix[11]),
					new Vector4(matrix[12], matrix[13], matrix[14], matrix[15]));
			}
			else
			{
				if (nodeMetadata.Scale != null)
				{
					var scale = nodeMetadata.Scale;
					localToParent *= Matrix4.CreateScale(scale[0], scale[1], scale[2]);
				}

				if (nodeMetadata.Rotation != null)
				{
					var rotate = nodeMetadata.Rotation;
					localToParent *= Matrix4.CreateFromQuaternion(new Quaternion(rotate[0], rotate[1], rotate[2], rotate[3]));
				}

				if (nodeMetadata.Translation != null)
				{
					var translate = nodeMetadata.Translation;
					localToParent *= Matrix4.CreateTranslation(translate[0], translate[1], translate[2]);
				}
			}

			return localToParent;
		}

		public override void Dispose()
		{
			base.Dispose();

			if (HasMesh)
				Mesh.Dispose();
		}
	}
}
