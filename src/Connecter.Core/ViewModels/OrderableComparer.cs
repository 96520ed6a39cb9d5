/*
 * Orders IOrderable items by ascending OrderingPriority through one shared Instance; items that
 * are not IOrderable fail the cast.
 */
namespace Connecter.ViewModels
{
	using System;
	using System.Collections;

	public class OrderableComparer : IComparer
	{
		public static readonly OrderableComparer Instance = new OrderableComparer();


		public int Compare(object x, object y)
		{
			return ((IOrderable)x).OrderingPriority.CompareTo(((IOrderable)y).OrderingPriority);
		}
	}
}
