/*
 * Version 3 update that gives the base three extensions and also merges the same string into
 * OtherFileTypes, which strips them from every other custom file-type setting.
 */
using Connecter.IO;

namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver3_RestoreDefaultOtherFileTypes : ExtensionsUpdate
	{
		private readonly string mExtensions = $".zip;.pdf;.ies;";
		
		public override int Version => 3;

		protected override string Extensions => mExtensions;

		protected override void UpdateCustomExtensions(IComponentSettingsProvider settingsProvider)
		{
			ExtensionsUpdateUtils.AddNewOtherTypeExtensions(settingsProvider, mExtensions);
		}
	}
}
