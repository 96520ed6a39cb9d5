/*
 * Exposes a sequence of SettingDescriptor entries that describe settings.
 */
using System.Collections.Generic;

namespace Connecter.Extensibility
{
	public interface ISettingsDescriptor
    {
        IEnumerable<SettingDescriptor> Settings { get; }
	}
}
