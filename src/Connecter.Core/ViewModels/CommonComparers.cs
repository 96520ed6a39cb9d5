/*
 * Provides non-generic IComparer singletons, the form ListCollectionView.CustomSort takes, that
 * order items by creation time in either direction or by title or name through
 * NaturalSortOrder.StrCmpLogicalW. Each Compare casts both arguments to its interface, so an item
 * that does not implement it throws InvalidCastException.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    ///<summary>
    ///</summary>
    public class IContainCreatedAtDescSorter : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IContainCreatedAtDescSorter Instance = new IContainCreatedAtDescSorter();

        #region IComparer Members

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            // A null argument passes the cast but then throws NullReferenceException when
            // CreatedAt is read.
            var v = (IContainCreatedAt)x;
            var w = (IContainCreatedAt)y;
            // Negating the result puts newer items first: if x was created before y, CompareTo is
            // negative and the returned value is positive, so x sorts after y.
            var c = v.CreatedAt.CompareTo(w.CreatedAt);
            if (c == 0)
            {
                // Equal timestamps compare as equal.
                return 0;
            }
            return c * -1;
        }

        #endregion
    }

    ///<summary>
    ///</summary>
    public class IContainCreatedAtAscSorter : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IContainCreatedAtAscSorter Instance = new IContainCreatedAtAscSorter();

        #region IComparer Members

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var v = (IContainCreatedAt)x;
            var w = (IContainCreatedAt)y;
            // The raw CompareTo result keeps older items first.
            var c = v.CreatedAt.CompareTo(w.CreatedAt);
            if (c == 0)
            {
                // Equal timestamps compare as equal.
                return 0;
            }
            return c;
        }

        #endregion
    }

    ///<summary>
    ///</summary>
    public class IContainTitleComparer : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IContainTitleComparer Instance = new IContainTitleComparer();

        #region IComparer Members

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var x1 = (IContainTitle)x;
            var y1 = (IContainTitle)y;
            // The outcome is whatever NaturalSortOrder.StrCmpLogicalW returns for the two titles.
            return NaturalSortOrder.StrCmpLogicalW(x1.Title, y1.Title);
        }

        #endregion
    }

    ///<summary>
    ///</summary>
    public class IContainNameComparer : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IContainNameComparer Instance = new IContainNameComparer();

        #region IComparer Members

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var x1 = (IContainName)x;
            var y1 = (IContainName)y;
            // Same as the title comparer, applied to Name.
            return NaturalSortOrder.StrCmpLogicalW(x1.Name, y1.Name);
        }

        #endregion
    }

    ///<summary>
    ///</summary>
    public class IContainNameDescendingComparer : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IContainNameDescendingComparer Instance = new IContainNameDescendingComparer();

        #region IComparer Members

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var x1 = (IContainName)x;
            var y1 = (IContainName)y;
            // Descending order comes from passing the names in swapped order rather than negating
            // the result.
            return NaturalSortOrder.StrCmpLogicalW(y1.Name, x1.Name);
        }

        #endregion
    }
}
