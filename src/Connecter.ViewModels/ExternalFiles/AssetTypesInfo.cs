/*
 * Holds counts of bitmaps (total, missing, found), xrefs and proxies in read-only fields set once.
 */
namespace Connecter.ViewModels.ExternalFiles
{
	class AssetTypesInfo
	{
		public readonly int BitmapsCount;
		public readonly int MissingBitmapsCount;
		public readonly int FoundBitmapsCount;
		public readonly int XrefsCount;
		public readonly int ProxiesCount;

		/// <summary>
		/// Values are stored as passed; nothing checks that missing and found add up to the total.
		/// </summary>
		public AssetTypesInfo(int bitmapsCount, int missingBitmapsCount, int foundBitmapsCount, int xrefsCount, int proxiesCount)
		{
			BitmapsCount = bitmapsCount;
			MissingBitmapsCount = missingBitmapsCount;
			XrefsCount = xrefsCount;
			ProxiesCount = proxiesCount;
			FoundBitmapsCount = foundBitmapsCount;
		}
	}
}
