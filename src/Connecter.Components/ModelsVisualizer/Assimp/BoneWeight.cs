using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Represents bone weight
    /// </summary>
    class BoneWeight
    {
        /// <summary>
        /// Constant value of the BONES SUM
        /// </summary>
        public const int BONES_WEIGHT_SUM = 1;
        public OpenTK.Matrix4 OffsetMatrix;

        public BoneNode BoneNode {
            get;
            private set;
        }

        /// <summary>
        /// Settable after construction. BONES_WEIGHT_SUM names the total of 1 that a vertex's
        /// weights add up to.
        /// </summary>
        public float Weight {
            get;
            set;
        }

        public BoneWeight(BoneNode boneNode, float weight)
        {
            BoneNode = boneNode;
            Weight = weight;
        }
    }
}
