/*
 * Exposes the stored Blender integration version through a shared component. Initialize scopes the
 * injected settings store to the Blender component name. Version then reads and writes that store
 * as a string under key 3.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.IO;

namespace Connecter.Components.Integration.Blender
{
	/// <summary>
	/// The two exports share one instance because of the Shared creation policy, so both imports
	/// see the same settings store.
	/// </summary>
	[Export(typeof(IApplicationComponent))]
	[Export(typeof(BlenderComponentSettingsProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class BlenderComponentSettingsProvider : ApplicationComponentBase
	{
		private const ushort VersionSettingKey = 3;

		private readonly IComponentSettingsProvider mSettingsProvider;

		public VersionInfo Version
		{
			get
			{
				var stringValue = mSettingsProvider.TryGetStringValue(VersionSettingKey);
				// An absent or empty stored string yields null rather than a parsed version, so
				// callers must handle an unset version.
				return stringValue.IsNullOrEmpty() ? null : VersionInfo.FromString(stringValue);
			}
			set
			{
				mSettingsProvider.SetStringValue(VersionSettingKey, value.ToString());
			}
		}


		[ImportingConstructor]
		public BlenderComponentSettingsProvider(IComponentSettingsProvider settingsProvider)
		{
			mSettingsProvider = settingsProvider;
		}

		public override AppComponentInitResult Initialize()
		{
			mSettingsProvider.Initialize(BlenderIntegrationSettings.ComponentName);
			return AppComponentInitResult.Keep;
		}
	}
}
