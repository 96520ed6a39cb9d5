/*
 * Domain event raised when the model visualizer has initialized. It carries an optional version
 * change for each of two visualizers, and a null change means that visualizer's version did not
 * change. The two Has flags only test their change for null. VisualizerVersionChange pairs the old
 * and new version numbers, both fixed at construction.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class ModelVisualizerInitialized : IDomainEvent
    {
        public bool HasAssimpVisualizerVersionChanged
        {
            get { return AssimpVisualizerVersionChange != null; }
        }

        public bool HasSubstanceVisualizerVersionChanged
        {
            get { return SubstanceVisualizerVersionChange != null; }
        }

        public VisualizerVersionChange AssimpVisualizerVersionChange { get; private set; }

        public VisualizerVersionChange SubstanceVisualizerVersionChange { get; private set; }

        /// <summary>
        /// Either argument may be null to report no change for that visualizer.
        /// </summary>
        public ModelVisualizerInitialized(VisualizerVersionChange assimpVisualizerVersionChange,
                                          VisualizerVersionChange substanceVisualizerVersionChange)
        {
            AssimpVisualizerVersionChange = assimpVisualizerVersionChange;
            SubstanceVisualizerVersionChange = substanceVisualizerVersionChange;

        }
    }

    public class VisualizerVersionChange
    {
        public int OldVersion { get; private set; }

        public int NewVersion { get; private set; }

        public VisualizerVersionChange(int oldVersion, int newVersion)
        {
            OldVersion = oldVersion;
            NewVersion = newVersion;
        }
    }
}
