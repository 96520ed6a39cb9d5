/*
 * Gives each item type a fixed ushort id and lets callers check whether a raw id names one of
 * them.
 */
namespace Connecter.ViewModels
{
	public static class ItemTypeIds
	{
		public const ushort Model = 1;
		public const ushort Material = 2;
		public const ushort Image = 3;
		public const ushort Other = 4;
		public const ushort Video = 5;
		public const ushort Audio = 6;
		public const ushort BIM = 7;
		public const ushort CAD = 8;
		public const ushort Script = 9;

		/// <summary>
		/// Accepts the ids 1 to 9, Model through Script.
		/// </summary>
		public static bool IsValidID( ushort id )
		{
			// The range test relies on the ids being consecutive, so 0 and 10 fail, and a new id
			// outside Model to Script fails unless a bound changes.
			return id >= ItemTypeIds.Model && id <= ItemTypeIds.Script;
		}
	}
}
