/*
 * Holds two user-interaction flags, both true by default. CreateDefault returns a new instance on
 * each call, so changing one caller's settings leaves others unaffected.
 */
namespace Connecter
{
    public class VersionControlUserInteractionSettings
    {
        public static VersionControlUserInteractionSettings CreateDefault()
        {
            return new VersionControlUserInteractionSettings();
        }

        public bool AskUserToChooseBetweenVersionOrVariantOnDrop { get; set; }
        public bool AskUserForConfirmationWhenRemovingVariant { get; set; }

        public VersionControlUserInteractionSettings()
        {
            AskUserToChooseBetweenVersionOrVariantOnDrop = true;
            AskUserForConfirmationWhenRemovingVariant = true;
        }
    }
}
