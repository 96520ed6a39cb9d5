/*
 * Version 4 update whose list is the shared default video string, so edits to that string change
 * this update too.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver4_AddDefaultVideoFileTypesToGlobalList : ExtensionsUpdate
	{
		public override int Version => 4;

		protected override string Extensions => ItemTypesExtensions.StrDefaultVideoExtensions;
	}
}
