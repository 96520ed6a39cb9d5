/*
 * Version 5 update listing the four extensions .rvt, .rfa, .rte and .rft.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver5_AddRevitFileTypesToGlobalList : ExtensionsUpdate
	{
		public override int Version => 5;

		protected override string Extensions => ".rvt;.rfa;.rte;.rft;";
	}
}
