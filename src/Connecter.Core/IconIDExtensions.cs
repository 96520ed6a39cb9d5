/*
 * Null-tolerant checks on IconID. IsNone needs a non-null value equal to None, while IsNullOrNone
 * also accepts null and tests Value with IsNullOrEmpty, so a null IconID counts as not None and
 * also as null-or-none.
 */
namespace Connecter
{
	public static class IconIDExtensions
	{
		public static bool IsNone(this IconID iconID)
		{
			return iconID != null && iconID == IconID.None;
		}

		public static bool IsNotNone(this IconID iconID)
		{
			return !iconID.IsNone();
		}

		public static bool IsNullOrNone(this IconID iconID)
		{
			return iconID == null || iconID.Value.IsNullOrEmpty();
		}

		public static bool IsNotNullOrNone(this IconID iconID)
		{
			return !iconID.IsNullOrNone();
		}
	}
}
