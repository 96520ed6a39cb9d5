/*
 * Version 8 update whose extension string is the Value of FileExtensions.CUAP.
 */
using Connecter.IO;

namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver8_AddCuapToGlobalList : ExtensionsUpdate
	{
		public override int Version => 8;

		protected override string Extensions => FileExtensions.CUAP.Value;
	}
}
