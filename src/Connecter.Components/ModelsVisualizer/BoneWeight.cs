/*
 * Pairs one bone with its influence weight on a vertex and an offset matrix; only the bone is
 * fixed after construction.
 */
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
	internal class BoneWeight
	{
		public const int BONES_WEIGHT_SUM = 1;

		public Matrix4 OffsetMatrix;

		public BoneNode BoneNode { get; private set; }
		public float Weight { get; set; }

		public BoneWeight(BoneNode boneNode, float weight)
		{
			BoneNode = boneNode;
			Weight = weight;
		}
	}
}
