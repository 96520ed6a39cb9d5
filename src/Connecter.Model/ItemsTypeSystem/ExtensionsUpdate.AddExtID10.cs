/*
 * Version 10 update that passes the model and other extension groups, joined into one string, to
 * the ExtensionsUpdate base, and also merges only the other group into the OtherFileTypes setting.
 */
using Connecter.IO;

namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver10_AddNewExtensionsToGlobalList : ExtensionsUpdate
	{
		private readonly string mModelExtensions = ".val;.dyf;.ghuser;";
		private readonly string mOtherExtensions = ".gh;.dyn;.mcr;.ms;.mse;.ini;";
		private readonly string mAllExtensions;

		public override int Version => 10;

		protected override string Extensions => mAllExtensions;

		public ExtensionsUpdate_To_Ver10_AddNewExtensionsToGlobalList()
		{
			// Both groups end with ';', so plain concatenation keeps a separator between them.
			mAllExtensions = $"{mModelExtensions}{mOtherExtensions}";
		}

		protected override void UpdateCustomExtensions(IComponentSettingsProvider settingsProvider)
		{
			ExtensionsUpdateUtils.AddNewOtherTypeExtensions(settingsProvider, mOtherExtensions);
		}
	}
}
