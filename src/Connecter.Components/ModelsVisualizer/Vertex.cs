/*
 * Immutable vertex record holding its index, position and the bone weights that influence it. The
 * two-argument constructor gives an empty weight list, so HasBones is false for those vertices.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
	internal class Vertex
	{
		public int Index { get; private set; }
		public Vector3 Position { get; private set; }
		public IReadOnlyList<BoneWeight> Bones { get; private set; }
		public bool HasBones => Bones.IsNotEmpty();

		public Vertex(int index, Vector3 position) : this(index, position, ImmutableArray<BoneWeight>.Empty)
		{
		}

		public Vertex(int index, Vector3 position, IReadOnlyList<BoneWeight> bones)
		{
			Index = index;
			Position = position;
			Bones = bones;
		}
	}
}
