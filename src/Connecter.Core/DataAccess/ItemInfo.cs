/*
 * Plain holder pairing an item's numeric ID with its full path.
 */
namespace Connecter.DataAccess
{
	public sealed class ItemInfo
	{
		public long ID { get; set; }

		public string FullPath { get; set; }
	}
}
