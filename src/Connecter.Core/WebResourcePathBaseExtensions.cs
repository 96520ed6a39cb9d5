/*
 * Null-tolerant emptiness checks for any WebResourcePathBase type.
 */
namespace Connecter
{
	public static class WebResourcePathBaseExtensions
	{
		public static bool IsNullOrEmpty<T>(this WebResourcePathBase<T> path) where T : WebResourcePathBase<T>
		{
			// Being an extension method, it can be called on a null reference and then returns
			// true.
			return path == null || path.FullPath.IsNullOrEmpty();
		}

		public static bool IsNotNullOrEmpty<T>(this WebResourcePathBase<T> path) where T : WebResourcePathBase<T>
		{
			return !path.IsNullOrEmpty();
		}
	}
}
