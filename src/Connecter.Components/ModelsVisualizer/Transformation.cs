/*
 * Holds one skeletal node's matrices for the current animation frame. Update first takes the
 * local-to-parent matrix from the animation at the given time, falling back to the node's static
 * transform when the animation has no entry for the node's name. It then combines that matrix with
 * the parent's world matrix. Both matrices start as identity.
 */
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
	internal class Transformation
	{
		private readonly SkeletalNode mSkeletalNode;
		private Matrix4 mLocalToParentMatrixForCurrentFrame;

		public Matrix4 LocalToWorldMatrixForCurrentFrame { get; private set; }

		public Transformation(SkeletalNode node)
		{
			mSkeletalNode = node;
			LocalToWorldMatrixForCurrentFrame = Matrix4.Identity;
			mLocalToParentMatrixForCurrentFrame = Matrix4.Identity;
		}

		public void Update(Animation animation, int timeValue)
		{
			UpdateLocalToParentMatrix(animation, timeValue);
			UpdateLocalToWorldMatrix();
		}

		private void UpdateLocalToParentMatrix(Animation animation, int timeValue)
		{
			// When found, the result is written into the field through the ref argument.
			bool transformationFound = TickTransformationManager.GetAnimationTransformationByNodeName(animation, timeValue, mSkeletalNode.Name, ref mLocalToParentMatrixForCurrentFrame);
			if (!transformationFound)
			{
				mLocalToParentMatrixForCurrentFrame = mSkeletalNode.SceneNode.Transform.ToOpenTKMatrix();
			}			
		}

		private void UpdateLocalToWorldMatrix()
		{
			// The local matrix goes on the left of the parent's world matrix, as in GeometryNode.
			// The parent's value is read as it stands, so parents must be updated first.
			LocalToWorldMatrixForCurrentFrame = mLocalToParentMatrixForCurrentFrame * GetParentLocalToWorldMatrixForCurrentFrame();
		}

		private Matrix4 GetParentLocalToWorldMatrixForCurrentFrame()
		{
			if (mSkeletalNode.HasParent)
			{
				return mSkeletalNode.Parent.Transformation.LocalToWorldMatrixForCurrentFrame;
			}
			return Matrix4.Identity;
		}
	}
}
