/*
 * Orders IOrderable items from highest to lowest OrderingPriority by negating the ascending
 * comparison, through one shared Instance.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.Collections;

	public class OrderableComparerByDescending : IComparer
	{
		public static readonly OrderableComparerByDescending Instance = new OrderableComparerByDescending();

		public int Compare(object x, object y)
		{
			return ((IOrderable) x).OrderingPriority.CompareTo(((IOrderable) y).OrderingPriority)*-1;
		}
	}
}
