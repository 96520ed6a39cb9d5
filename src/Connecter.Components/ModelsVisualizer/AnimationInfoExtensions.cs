namespace Connecter.Components.ModelsVisualizer
{
    internal static class AnimationInfoExtensions
    {
        /// <summary>
        /// False for null and for AnimationInfo.None, the value of a model without animation.
        /// </summary>
        public static bool IsNotNullOrNone(this AnimationInfo animationInfo)
        {
            return animationInfo != null && !ReferenceEquals(animationInfo, AnimationInfo.None);
        }
    }
}
