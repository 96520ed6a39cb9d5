using System.Collections;

namespace Connecter.ViewModels
{
    ///<summary>
    ///Specifies ordering priority. The priority is not as important as the order. For example, 10,20,30 or 10,11,12 would give the same result.
    ///</summary>
    public interface IOrderable
    {
        ///<summary>
        ///Specifies ordering priority
        ///</summary>
        double OrderingPriority { get; }
    }


    ///<summary>
    ///Generic comparer for inspecting IOrderable
    ///</summary>
    public class OrderableComparer : IComparer
    {
        /// <summary>
        /// The static constructor makes Instance available before any use of the class.
        /// </summary>
        static OrderableComparer()
        {
            Instance = new OrderableComparer();
        }


        ///<summary>
        ///</summary>
        public static OrderableComparer Instance { get; private set; }
        #region IComparer Members

        ///<summary>
        ///Compares the two objects
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public int Compare(object x, object y)
        {
            var v = (IOrderable)x;
            var w = (IOrderable)y;
            // Ascending by priority; double.CompareTo places NaN before every other value.
            return v.OrderingPriority.CompareTo(w.OrderingPriority);
        }

        #endregion
    }


}
