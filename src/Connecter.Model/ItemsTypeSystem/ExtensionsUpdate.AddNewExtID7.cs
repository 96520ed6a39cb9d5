/*
 * Update that reports version 7 with an extension string that, once concatenated, equals the
 * version 11 update's string; only where the ';' separators sit in the literals differs.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_AddNewExtensions : ExtensionsUpdate
	{
		public override int Version => 7;

		protected override string Extensions => ".csc;.csr;.mel;.py;.rb;.rbs;.iges;.gsm;" +
												";.pln;.pla;" +
												".aac;.aiff;.alac;.flac;.m4a;.mp3;.wav;.wma;" +
												".abc;.vrscene;.mdl;.3mf;.ai;.eps;.svg;.webp;";
	}
}
