/*
 * Walks up the logical tree with LogicalTreeHelper.GetParent. GetFirstVisualParent returns the
 * nearest ancestor that is a Visual, or null once the root is passed. Ancestors lazily yields each
 * ancestor of type T, nearest first, and skips the others.
 */
namespace sybelio.Presentation.WPF
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;

	public class LogicalTreeUtils
	{
		public static Visual GetFirstVisualParent(DependencyObject obj)
		{
			Visual result = null;
			DependencyObject current = obj;

			// The parent is fetched before testing, so the starting object itself is never
			// considered.
			do
			{
				current = LogicalTreeHelper.GetParent(current);

				result = current as Visual;
			}
			while (current != null && result == null);

			return result;
		}

		public static IEnumerable<T> Ancestors<T>(DependencyObject obj)
			where T : DependencyObject
		{
			DependencyObject parent = obj;
			do
			{
				parent = LogicalTreeHelper.GetParent(parent);

				T tparent = parent as T;
				if (tparent != null)
				{
					yield return tparent;
				}
			}
			while (parent != null);
		}
	}
}
