/*
 * Typed accessors for the two DataSet keys used when sending tags: a string snapshot of tag
 * events, and the index of the last tag event included in that snapshot. Each key is stored and
 * removed separately, so callers keep the two in step themselves.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    static class SendingTagsStepDataSetExtensions
    {
        #region TagEventsSnapshot

        public static bool HasTagEventsSnapshot( this DataSet dataSet )
        {
            return dataSet.Exists( "TagEventsSnapshot" );
        }

        public static string GetTagEventsSnapshot( this DataSet dataSet )
        {
            return dataSet.GetString( "TagEventsSnapshot" );
        }

        public static void SetTagEventsSnapshot( this DataSet dataSet, string value )
        {
            dataSet.SetString( "TagEventsSnapshot", value );
        }

        /// <summary>
        /// The caller supplies the value to use when no index is stored, for example a starting
        /// index when no snapshot has been taken yet.
        /// </summary>
        public static long TryGetLastTagEventIndexInSnapshot( this DataSet dataSet, long defaultIfNotFound )
        {
            return dataSet.TryGetLong( "LastTagEventIndexInSnapshot", defaultIfNotFound );
        }

        public static void SetLastTagEventIndexInSnapshot( this DataSet dataSet, long value )
        {
            dataSet.SetLong( "LastTagEventIndexInSnapshot", value );
        }

        /// <summary>
        /// Removes only the snapshot string. The stored index stays until
        /// RemoveLastTagEventIndexInSnapshot is also called.
        /// </summary>
        public static void RemoveTagEventsSnapshot( this DataSet dataSet )
        {
            dataSet.Remove( "TagEventsSnapshot" );
        }

        public static void RemoveLastTagEventIndexInSnapshot( this DataSet dataSet )
        {
            dataSet.Remove( "LastTagEventIndexInSnapshot" );
        }
        #endregion
    }
}
