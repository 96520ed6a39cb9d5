namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Holds informations about an animation inside a scene
    /// </summary><remarks>
    /// Implemented as an immutable class
    /// </remarks>
    internal class AnimationInfo
    {
        /// <summary>
        /// The sentinel for a scene without animation uses -1 for both duration and tick rate.
        /// </summary>
        public static readonly AnimationInfo None = new AnimationInfo(string.Empty, -1, -1);

        /// <summary>
        /// Duration is passed in ticks, so seconds are Duration / TicksPerSecond.
        /// </summary>
        public AnimationInfo(string name, double duration, double ticksPerSecond)
        {
            this.Name = name;
            this.Duration = duration;
            this.TicksPerSecond = ticksPerSecond;
        }

        public string Name { get; private set; }

        public double Duration { get; private set; }

        public double TicksPerSecond { get; private set; }
    }
}
