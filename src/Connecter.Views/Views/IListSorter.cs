/*
 * A non-generic comparer that also carries a settable ascending or descending sort direction.
 */
using System.Collections;
using System.ComponentModel;

namespace Connecter.Views
{
  public interface IListSorter : IComparer
  {
    ListSortDirection SortDirection
    {
      get;
      set;
    }
  }
}
