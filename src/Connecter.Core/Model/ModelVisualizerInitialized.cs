namespace Connecter.Model
{
    /// <summary>Fired when the model visualizer was initialized.</summary>
    public sealed class ModelVisualizerInitialized : IDomainEvent
    {
        /// <summary>Gets a value indicating whether the Assimp model visualizer version has changed.</summary>
        public bool HasAssimpVisualizerVersionChanged { get; private set; }

        /// <summary>Gets a value indicating whether the Substance Engine visualizer version has changed.</summary>
        public bool HasSubstanceVisualizerVersionChanged { get; private set; }

        /// <summary>Initializes instance of <see cref="ModelVisualizerInitialized"/> class.</summary>
        /// <param name="hasAssimpVisualizerVersionChanged">Assimp model visualizer version changed (or was created for the first time).</param>
        /// <param name="hasSubstanceVisualizerVersionChanged">Substance Engine visualizer version changed (or was created for the first time).</param>
        public ModelVisualizerInitialized(bool hasAssimpVisualizerVersionChanged, bool hasSubstanceVisualizerVersionChanged)
        {
            // Each flag is true both when that visualizer's version changed and when it was
            // created for the first time, so listeners cannot tell the two cases apart.
            HasAssimpVisualizerVersionChanged = hasAssimpVisualizerVersionChanged;
            HasSubstanceVisualizerVersionChanged = hasSubstanceVisualizerVersionChanged;
        }
    }
}
