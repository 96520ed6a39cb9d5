/*
 * Version 7 update whose only extension is .glb.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver7_AddGlbToGlobalList : ExtensionsUpdate
	{
		public override int Version => 7;

		protected override string Extensions => ".glb;";
	}
}
