/*
 * Keeps a skeletal node's local-to-parent and local-to-world matrices for the current animation
 * frame. Update first resolves the local matrix from the animation at the given time, falling back
 * to the scene node's own Transform. It then multiplies that by the parent's stored world matrix.
 * Parents must therefore be updated before their children in a frame; SkeletalNode.Update does so,
 * but only for nodes with a bone or flagged as necessary.
 */
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Represents a node's transformation.
    /// </summary>
    internal class Transformation
    {
        #region Private members

        private readonly SkeletalNode mSkeletalNode;
        private Matrix4 mLocalToParentMatrixForCurrentFrame;

        #endregion

        #region Internal properties

        /// <summary>Gets the local to world matrix for current frame.</summary>
        public Matrix4 LocalToWorldMatrixForCurrentFrame { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Transformation"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public Transformation(SkeletalNode node)
        {
            mSkeletalNode = node;
            LocalToWorldMatrixForCurrentFrame = Matrix4.Identity;
            mLocalToParentMatrixForCurrentFrame = Matrix4.Identity;
        }

        #region Internal methods

        public void Update(global::Assimp.Animation animation, int timeValue)
        {
            UpdateLocalToParentMatrix(animation, timeValue);
            UpdateLocalToWorldMatrix();
        }

        #endregion

        #region Private methods

        private void UpdateLocalToParentMatrix(global::Assimp.Animation animation, int timeValue)
        {
            // On success the manager writes the animated matrix into the field by ref; false means
            // no animation data was found for this node name.
            var result = TickTransformationManager.GetAnimationTransformationByNodeName(animation, timeValue, mSkeletalNode.Name, ref mLocalToParentMatrixForCurrentFrame);
            if (result == false) {
                mLocalToParentMatrixForCurrentFrame = mSkeletalNode.SceneNode.Transform.ToOpenTKMatrix();
            }
        }

        private void UpdateLocalToWorldMatrix()
        {
            // OpenTK multiplies row vectors, so local * parent applies the node's own transform
            // first, then the parent's.
            LocalToWorldMatrixForCurrentFrame = mLocalToParentMatrixForCurrentFrame * GetParentLocalToWorldMatrixForCurrentFrame();
        }

        private Matrix4 GetParentLocalToWorldMatrixForCurrentFrame()
        {
            if (mSkeletalNode.HasParent) {
                return mSkeletalNode.Parent.Transformation.LocalToWorldMatrixForCurrentFrame;
            }
            else {
                // For a root node, the world matrix equals its local matrix.
                return Matrix4.Identity;
            }
        }

        #endregion
    }
}
