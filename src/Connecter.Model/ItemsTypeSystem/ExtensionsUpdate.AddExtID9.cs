/*
 * Version 9 update listing four extensions, with no custom settings step.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver9_AddNewExtensionsToGlobalList : ExtensionsUpdate
	{
		public override int Version => 9;

		protected override string Extensions => $".usd;.renv;.vrmat;.rmtl;";
	}
}
