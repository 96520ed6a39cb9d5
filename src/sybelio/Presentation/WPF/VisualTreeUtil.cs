namespace sybelio.Presentation.WPF
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;

	/// <summary>
	/// Walks of the visual tree, up to ancestors and down to descendants.
	/// </summary>
	public static class VisualTreeUtil
	{
		/// <summary>
		/// Ancestors of type T, nearest first; the element itself is not included. Where the
		/// visual tree ends (e.g. in a popup) the walk goes on through the logical parent.
		/// </summary>
		public static IEnumerable<T> Ancestors<T>(DependencyObject element) where T : DependencyObject
		{
			DependencyObject current = GetParent(element);
			while (current != null)
			{
				T match = current as T;
				if (match != null)
				{
					yield return match;
				}
				current = GetParent(current);
			}
		}

		/// <summary>
		/// The nearest ancestor of type T, or null.
		/// </summary>
		public static T FindParent<T>(DependencyObject element) where T : DependencyObject
		{
			return Ancestors<T>(element).FirstOrDefault();
		}

		/// <summary>
		/// Descendants of type T, depth first in child order; the element itself is not included.
		/// </summary>
		public static IEnumerable<T> Children<T>(this DependencyObject element) where T : DependencyObject
		{
			if (element == null)
			{
				yield break;
			}

			var pending = new Stack<DependencyObject>();
			PushChildren(pending, element);
			while (pending.Count > 0)
			{
				DependencyObject current = pending.Pop();
				T match = current as T;
				if (match != null)
				{
					yield return match;
				}
				PushChildren(pending, current);
			}
		}

		/// <summary>
		/// The first descendant of type T, or null.
		/// </summary>
		public static T FindChild<T>(this DependencyObject element) where T : DependencyObject
		{
			return Children<T>(element).FirstOrDefault();
		}

		/// <summary>
		/// The first descendant of type T whose Name is childName, or null.
		/// </summary>
		public static T FindChild<T>(this DependencyObject element, string childName) where T : DependencyObject
		{
			return Children<T>(element).FirstOrDefault(child => child is FrameworkElement && ((FrameworkElement)(object)child).Name == childName);
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			if (element is Visual || element is Visual3D)
			{
				DependencyObject parent = VisualTreeHelper.GetParent(element);
				if (parent != null)
				{
					return parent;
				}
			}

			return LogicalTreeHelper.GetParent(element);
		}

		private static void PushChildren(Stack<DependencyObject> pending, DependencyObject element)
		{
			if (!(element is Visual || element is Visual3D))
			{
				return;
			}

			// Pushed last to first, so the first child is popped first.
			for (int i = VisualTreeHelper.GetChildrenCount(element) - 1; i >= 0; i--)
			{
				pending.Push(VisualTreeHelper.GetChild(element, i));
			}
		}
	}
}
