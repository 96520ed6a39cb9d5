/*
 * Computes the animated transform of scene nodes at an integer tick from Assimp node animation
 * channels. GetAnimationTransformationByNodeName finds a node's channel and builds its matrix from
 * the position, rotation and scaling keys around the tick. Each component blends the two
 * bracketing keys through one shared static Interpolater. GetParentTransformationMatrix climbs the
 * parent chain with that lookup until it reaches an ancestor that has a channel.
 */
using System;
using System.Linq;
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Tick transformation manager
    /// </summary>
    internal static class TickTransformationManager
    {
        /// <summary>
        /// Interpolater
        /// </summary>
        private static Interpolater Interpolater;

        /// <summary>
        /// Initializes static members of the <see cref="TickTransformationManager"/> class.
        /// </summary>
        static TickTransformationManager()
        {
            // Every interpolation call in this class goes through this one instance, created
            // before first use.
            Interpolater = new Interpolater();
        }

        /// <summary>
        /// Gets the parent transformation matrix.
        /// </summary>
        /// <param name="animation">The animation.</param>
        /// <param name="tick">The tick.</param>
        /// <param name="node">The node.</param>
        /// <param name="animationTransformationMatrix">The animation transformation matrix.</param>
        public static Boolean GetParentTransformationMatrix(Animation animation, Int32 tick, Node node, out Matrix4 animationTransformationMatrix)
        {
            var retVal = false;
            var transFormationMatrix = Matrix4.Identity;
            // A node without a parent keeps the identity matrix, so the method returns false.
            if (node.Parent != null)
            {
                Matrix4 parentAnimationTransformationMatrix;
                // When the parent has a channel, its matrix replaces the identity and the climb
                // stops there. Only the nearest animated ancestor's matrix is returned, not a
                // product over all ancestors.
                var isIn = GetAnimationTransformationByNodeName(animation, tick, node.Parent.Name, ref transFormationMatrix);
                if (!isIn)
                {
                    GetParentTransformationMatrix(animation, tick, node.Parent, out parentAnimationTransformationMatrix);
                    // The matrix is still identity at this point, so this product just takes the
                    // grandparent chain's result.
                    transFormationMatrix *= parentAnimationTransformationMatrix;
                }
            }

            animationTransformationMatrix = transFormationMatrix;

            // The result is true only when the matrix differs from identity. An animated ancestor
            // whose keys evaluate to identity therefore also yields false.
            if (transFormationMatrix != Matrix4.Identity)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the animation transformation by node name.
        /// </summary>
        /// <param name="animation">The animation.</param>
        /// <param name="tick">The tick.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="animationTransformationMatrix">The animation transformation matrix.</param>
        public static Boolean GetAnimationTransformationByNodeName(Animation animation, Int32 tick, String nodeName, ref Matrix4 animationTransformationMatrix)
        {
            var retVal = false;
            // Only the first channel with a matching name is used. With no match, the ref argument
            // is left as the caller passed it and false is returned.
            var nodeAnimationChannel = animation.NodeAnimationChannels.Where(f => f.NodeName == nodeName).FirstOrDefault();
            if (nodeAnimationChannel != null)
            {
                animationTransformationMatrix = GetCurrTickTransformationMatrix(nodeAnimationChannel, tick);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the curr tick transformation matrix.
        /// </summary>
        /// <param name="nodeAnimationChannel">The node animation channel.</param>
        /// <param name="tick">The tick.</param>
        private static Matrix4 GetCurrTickTransformationMatrix(NodeAnimationChannel nodeAnimationChannel, Int32 tick)
        {
            // A component whose channel has no keys stays identity and does not affect the
            // product.
            var positionMatrix = Matrix4.Identity;
            var rotationMatrix = Matrix4.Identity;
            var scaleMatrix = Matrix4.Identity;
            Vector3 position;
            if (nodeAnimationChannel.HasPositionKeys)
            {
                position = GetPositionVector(tick, nodeAnimationChannel);
                positionMatrix = Matrix4.CreateTranslation(position);
            }

            if (nodeAnimationChannel.HasRotationKeys)
            {
                rotationMatrix = GetRotationMatrix(tick, nodeAnimationChannel);
            }

            Vector3 scale;
            if (nodeAnimationChannel.HasScalingKeys)
            {
                scale = GetScaleVector(tick, nodeAnimationChannel);
                scaleMatrix = Matrix4.CreateScale(scale);
            }

            // OpenTK multiplies row vectors on the left, so a vertex is scaled first, then
            // rotated, then translated.
            var transformationMatrix = scaleMatrix * rotationMatrix * positionMatrix;

            return transformationMatrix;
        }

        /// <summary>
        /// Gets the position vector.
        /// </summary>
        /// <param name="tick">The tick.</param>
        /// <param name="channel">The channel.</param>
        private static Vector3 GetPositionVector(Int32 tick, NodeAnimationChannel channel)
        {
            // The previous key is the one with the largest Time at or before the tick, and the
            // next key is the one with the smallest Time after it. For keys at 0, 10 and 20, tick
            // 15 picks 10 and 20, while tick 25 picks 20 for both, holding the last value. If the
            // tick is earlier than every key, Aggregate runs on an empty sequence and throws
            // InvalidOperationException.
            var previousVectorValues = channel.PositionKeys.Where(f => f.Time <= tick).Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
            var nextVectorValues = channel.PositionKeys.Where(f => f.Time > tick).ToList().Count > 0
                                 ? channel.PositionKeys.Where(f => f.Time > tick).Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2)
                                 : previousVectorValues;

            var transform = Interpolater.GetVector(previousVectorValues, nextVectorValues, tick);
            return transform;
        }

        /// <summary>
        /// Gets the scale vector.
        /// </summary>
        /// <param name="tick">The tick.</param>
        /// <param name="channel">The channel.</param>
        private static Vector3 GetScaleVector(Int32 tick, NodeAnimationChannel channel)
        {
            // Scaling keys are bracketed the same way as position keys, including the hold after
            // the last key and the throw before the first one.
            var prevScaleValue = channel.ScalingKeys.Where(f => f.Time <= tick).Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
            var nextScaleValue = channel.ScalingKeys.Where(f => f.Time > tick).ToList().Count > 0
                               ? channel.ScalingKeys.Where(f => f.Time > tick).Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2)
                               : prevScaleValue;

            var scale = Interpolater.GetVector(prevScaleValue, nextScaleValue, tick);
            return scale;
        }

        /// <summary>
        /// Gets the rotation matrix.
        /// </summary>
        /// <param name="tick">The tick.</param>
        /// <param name="channel">The channel.</param>
        private static Matrix4 GetRotationMatrix(Int32 tick, NodeAnimationChannel channel)
        {
            // Rotation keys are bracketed in the same way, and the two quaternions go to
            // GetQuaternion.
            var q1 = channel.RotationKeys.Where(f => f.Time <= tick).Aggregate((k1, k2) => k1.Time > k2.Time ? k1 : k2);
            var q2 = channel.RotationKeys.Where(f => f.Time > tick).ToList().Count > 0
                   ? channel.RotationKeys.Where(f => f.Time > tick).Aggregate((k1, k2) => k1.Time < k2.Time ? k1 : k2)
                   : q1;

            var quaternion = Interpolater.GetQuaternion(q1, q2, tick);
            // The blended quaternion is turned into a pure rotation matrix for the scale, rotation
            // and translation product.
            var rotation = Matrix4.CreateFromQuaternion(quaternion);
            return rotation;
        }
    }
}
