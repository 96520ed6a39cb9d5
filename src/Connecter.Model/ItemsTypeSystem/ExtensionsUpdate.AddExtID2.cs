/*
 * Version 2 update listing five extensions, with no custom settings step of its own.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver2 : ExtensionsUpdate
	{
		private readonly string mExtensions = ".uproject;.uasset;.sbs;.sbsar;.sbsprs;";

		protected override string Extensions => mExtensions;

		public override int Version => 2;
	}
}
