/*
 * A mutable holder for the stacking options and a Version number. The parameterless constructor
 * leaves every flag false and Version at 0.
 */
namespace Connecter
{
    /// <summary>
    /// Holds all the Stacking related user settings.
    /// </summary>
    public class StackingSettings
    {
        public static readonly StackingSettings Disabled = new StackingSettings();
        /// <summary>
        /// Default and Disabled refer to the same instance. Its properties have public setters, so
        /// a change made through one is visible through the other.
        /// </summary>
        public static readonly StackingSettings Default = Disabled;

        public int Version { get; set; }
        
        public bool EnableStacking { get; set; }

        public bool StackByName { get; set; }

        public bool EnableFuzzyMatching { get; set; }

        public bool StackByPbrTextures { get; set; }

        public bool StackByVersionAndVariants { get; set; }

        public bool StackByImageResolution { get; set; }

        public StackingSettings() { }

        /// <summary>
        /// Only the six flags are set here; Version stays 0.
        /// </summary>
        public StackingSettings(bool enableStacking, bool stackByName, bool enableFuzzyMatching, bool stackByPbrTextures, bool stackByVersionAndVariants, bool stackByImageResolution)
        {
            EnableStacking = enableStacking;
            StackByName = stackByName;
            EnableFuzzyMatching = enableFuzzyMatching;
            StackByPbrTextures = stackByPbrTextures;
            StackByVersionAndVariants = stackByVersionAndVariants;
            StackByImageResolution = stackByImageResolution;
        }
    }   
}
