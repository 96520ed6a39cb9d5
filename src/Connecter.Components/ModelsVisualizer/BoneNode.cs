/*
 * Links an Assimp bone to a skeletal node. Its world matrix is read live from that node's
 * transformation, so it reflects the last skeleton update.
 */
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
	internal class BoneNode
	{
		public SkeletalNode SkeletalNode { get; private set; }
		public Bone Bone { get; private set; }
		public string Name => Bone.Name;
		public Matrix4 LocalToWorldMatrix => SkeletalNode.Transformation.LocalToWorldMatrixForCurrentFrame;

		public BoneNode(Bone bone, SkeletalNode skeletalNode)
		{
			SkeletalNode = skeletalNode;
			Bone = bone;
		}
	}
}
