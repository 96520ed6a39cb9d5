/*
 * Holds one boolean setting for creating tags from a repository, and describes it to a settings
 * dialog as a check box labelled to include files from subfolders.
 */
using Connecter.Services;
using System.Collections.Generic;

namespace Connecter.ViewModels
{
    internal class CreateTagsFromRepositorySettings : ISettingsDialogSettings
    {
        public bool IncludeFilesFromSubrepositories { get; set; }

        public IEnumerable<SettingsDialogSettingDescriptor> SettingDescriptors { get; private set; }

        public CreateTagsFromRepositorySettings()
        {
			// The descriptor names the property through nameof, so renaming
			// IncludeFilesFromSubrepositories keeps the descriptor pointing at it.
			SettingDescriptors = new SettingsDialogSettingDescriptor[]
			{
				new SettingsDialogSettingDescriptor(nameof(IncludeFilesFromSubrepositories), "Include files from subfolders", SettingsDialogControlType.CheckBox)
			};
		}
    }
}
