/*
 * Supplies the setting descriptors as an enumerable, and is the type held by
 * ISettingsDialog.Settings.
 */
using System.Collections.Generic;

namespace Connecter.Services
{
	public interface ISettingsDialogSettings
	{
		IEnumerable<SettingsDialogSettingDescriptor> SettingDescriptors { get; }
	}
}
