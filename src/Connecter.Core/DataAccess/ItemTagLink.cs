/*
 * One item-to-tag link, recorded as the pair of IDs.
 */
namespace Connecter.DataAccess
{
	public class ItemTagLink
	{
		public long ItemID { get; set; }
		public long TagID { get; set; }
	}
}
