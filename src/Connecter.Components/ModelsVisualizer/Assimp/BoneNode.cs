/*
 * Pairs an Assimp bone with the SkeletalNode that drives it. The bone supplies the name, and the
 * skeletal node's transformation supplies the local-to-world matrix for the current frame, which
 * is read fresh on every access.
 */
using AssimpSceneBone = global::Assimp.Bone;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    class BoneNode
    {
        public SkeletalNode SkeletalNode
        {
            get;
            private set;
        }

        public AssimpSceneBone Bone
        {
            get;
            private set;
        }

        public string Name
        {
            get { return Bone.Name; }
        }

        public Matrix4 LocalToWorldMatrix
        {
            get {  return SkeletalNode.Transformation.LocalToWorldMatrixForCurrentFrame; }
        }

        public BoneNode(AssimpSceneBone bone, SkeletalNode skeletalNode)
        {
            SkeletalNode = skeletalNode;
            Bone = bone;
        }
    }
}
