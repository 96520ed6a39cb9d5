/*
 * Orders IIndexable items by their Index through a non-generic IComparer singleton.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    ///<summary>
    ///</summary>
    public class IndexableComprarer : IComparer
    {
        ///<summary>
        ///</summary>
        public static readonly IndexableComprarer Instance = new IndexableComprarer();

        ///<summary>
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var oX = (IIndexable)x;
            var oY = (IIndexable)y;
            // The difference gives the order: Index 3 against 7 returns -4, so x sorts first.
            return oX.Index - oY.Index;
        }
    }
}
