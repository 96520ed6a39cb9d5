/*
 * Version 11 update with no custom settings step; its string of script, BIM, audio and image
 * extensions is built from four concatenated literals.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver11_AddNewExtensionsToGlobalList : ExtensionsUpdate
	{
		public override int Version => 11;

		protected override string Extensions => ".csc;.csr;.mel;.py;.rb;.rbs;.iges;.gsm;" +
												";.pln;.pla" +
												";.aac;.aiff;.alac;.flac;.m4a;.mp3;.wav;.wma" +
												";.abc;.vrscene;.mdl;.3mf;.ai;.eps;.svg;.webp;";
	}
}
