using System.Collections.Generic;
using System.Collections.Immutable;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// A representation of a vertex: its index and position.
    /// </summary>
    internal class Vertex
    {
        /// <summary>Gets the index.</summary>
        public int Index { get; private set; }

        /// <summary>Gets the position.</summary>
        public Vector3 Position { get; private set; }

        /// <summary>Gets the bones.</summary>
        public IReadOnlyList<BoneWeight> Bones { get; private set; }

        /// <summary>Gets a value indicating whether this <see cref="Vertex"/> has at least one <see cref="BoneWeight"/>.</summary>
        /// <value><c>true</c> if this instance has bones; otherwise, <c>false</c>.</value>
        public bool HasBones { get { return Bones.IsNotEmpty(); } }

        /// <summary>Initializes a new instance of the <see cref="Vertex"/> class.</summary>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        public Vertex(int index, Vector3 position)
            : this(index, position, ImmutableArray<BoneWeight>.Empty)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Vertex"/> class.</summary>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        /// <param name="bones">The bone weights the vertex is affected by.</param>
        public Vertex(int index, Vector3 position, IReadOnlyList<BoneWeight> bones)
        {
            // The position-only constructor passes an empty bone list, so HasBones is false for
            // such vertices.
            Index = index;
            Position = position;
            Bones = bones;
        }
    }
}
