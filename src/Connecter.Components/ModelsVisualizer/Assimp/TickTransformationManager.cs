/*
 * Computes node transformation matrices for an Assimp animation at an integer tick. For each of
 * position, rotation and scale, it picks the keys on either side of the tick and interpolates
 * between them with Interpolater. Parent lookups climb the node hierarchy until they reach an
 * ancestor that has an animation channel.
 */
using System.Linq;
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
  internal static class TickTransformationManager
  {
    /// <summary>
    /// Returns the matrix of the nearest ancestor that has an animation channel, or identity if
    /// none does or the node has no parent. Because returnMatrix is still identity when the
    /// recursion result is multiplied in, the product is just that ancestor's matrix. The bool is
    /// true only when the result differs from identity.
    /// </summary>
    public static bool GetParentTransformationMatrix(Animation animation, int tick,
      Node node, out Matrix4 animationTransformationMatrix)
    {
      bool gotParentEffectsMatrix = false;
      Matrix4 returnMatrix = Matrix4.Identity;
      if (node.Parent != null)
      {
        Matrix4 newMatrix;
        // check if this node has the same name as an animation transformation
        bool nameTransformationFound = GetAnimationTransformationByNodeName(animation, tick,
          node.Parent.Name, ref returnMatrix);

        if (!nameTransformationFound)
        {
          GetParentTransformationMatrix(animation, tick, node.Parent, out newMatrix); //check node above
          returnMatrix *= newMatrix;
        }
      }
      animationTransformationMatrix = returnMatrix;
      if (returnMatrix != Matrix4.Identity)
        gotParentEffectsMatrix = true;

      return gotParentEffectsMatrix;
    }
    /// <summary>
    /// Takes the first channel whose NodeName matches. When none matches, it leaves the ref matrix
    /// untouched and returns false.
    /// </summary>
    public static bool GetAnimationTransformationByNodeName(Animation animation, int tick, string nodeName, ref Matrix4 animationTransformationMatrix)
    {
      bool getTransformation = false;
      NodeAnimationChannel nodeAnimationChannel = animation.NodeAnimationChannels.Where(f => f.NodeName == nodeName).FirstOrDefault();
      if (nodeAnimationChannel != null)
      {
        animationTransformationMatrix = GetCurrTickTransformationMatrix(nodeAnimationChannel, tick);
        getTransformation = true;
      }
      return getTransformation;
    }

    /// <summary>
    /// Components without keys stay identity. Under OpenTK's row-vector convention, the product
    /// scales a vertex first, then rotates it, then translates it.
    /// </summary>
    private static Matrix4 GetCurrTickTransformationMatrix(NodeAnimationChannel nodeAnimationChannel, int tick)
    {
      Matrix4 matrixTranslate = Matrix4.Identity;
      Matrix4 matrixRotate = Matrix4.Identity;
      Matrix4 matrixScale = Matrix4.Identity;
      Vector3 posVector;

      if (nodeAnimationChannel.HasPositionKeys)
      {
        posVector = GetPositionVector(tick, nodeAnimationChannel);
        matrixTranslate = Matrix4.CreateTranslation(posVector);
      }

      if (nodeAnimationChannel.HasRotationKeys)
      {
        matrixRotate = GetRotationMatrix(tick, nodeAnimationChannel);
      }

      Vector3 scaleVector;

      if (nodeAnimationChannel.HasScalingKeys)
      {
        scaleVector = GetScaleVector(tick, nodeAnimationChannel);
        matrixScale = Matrix4.CreateScale(scaleVector);
      }

      Matrix4 returnTransformationMatrix = matrixScale * matrixRotate * matrixTranslate;

      return returnTransformationMatrix;
    }

    /// <summary>
    /// Start is the latest key at or before tick, and end is the earliest key after it. With keys
    /// at 0, 10 and 20 and tick 12, start is 10 and end is 20. Past the last key, end equals start.
    /// At least one key must lie at or before tick, because Aggregate without a seed throws on an
    /// empty sequence.
    /// </summary>
    private static Vector3 GetPositionVector(int tick, NodeAnimationChannel channel)
    {
      VectorKey startKey = channel.PositionKeys.Where(f => f.Time <= tick).
        Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
      var positionKeys = channel.PositionKeys.Where(f => f.Time > tick).ToList();
      VectorKey endKey = ((positionKeys.Count() > 0) ? positionKeys.Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2) : startKey);

      Vector3 posVector = Interpolater.GetVector(startKey, endKey, tick);

      return posVector;
    }

    /// <summary>
    /// Same key selection as GetPositionVector, applied to the scaling keys.
    /// </summary>
    private static Vector3 GetScaleVector(int tick, NodeAnimationChannel channel)
    {
      VectorKey startKey = channel.ScalingKeys.Where(f => f.Time <= tick).
        Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
      var scalingKeys = channel.ScalingKeys.Where(f => f.Time > tick).ToList();
      VectorKey endKey = ((scalingKeys.Count() > 0) ? scalingKeys.Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2) : startKey);
      return Interpolater.GetVector(startKey, endKey, tick);
    }

    /// <summary>
    /// Same key selection, applied to the rotation keys, and the interpolated quaternion is turned
    /// into a rotation matrix.
    /// </summary>
    private static Matrix4 GetRotationMatrix(int tick, NodeAnimationChannel channel)
    {
      QuaternionKey startKey = channel.RotationKeys.Where(f => f.Time <= tick).
                      Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
      var rotationKeys = channel.RotationKeys.Where(f => f.Time > tick).ToList();
      QuaternionKey endKey = ((rotationKeys.Count() > 0) ? rotationKeys.Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2) : startKey);
      OpenTK.Quaternion rotationQ = Interpolater.GetQuaternion(startKey, endKey, tick);
      return Matrix4.CreateFromQuaternion(rotationQ);
    }
  }
}
