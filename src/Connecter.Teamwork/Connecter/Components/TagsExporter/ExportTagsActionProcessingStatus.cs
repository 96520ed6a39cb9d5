/*
 * Holds export progress: counters that the exporter sets directly and a stopwatch timing the span
 * between the start and stop calls.
 */
using System.Diagnostics;

namespace Connecter.Components.TagsExporter
{
    class ExportTagsActionProcessingStatus : IExportTagsActionProcessingStatus
    {
        readonly Stopwatch mStopwatch = new Stopwatch();

        public int AllTagsCount { get; set; }
        public int AllItemsCount { get; set; }
        public int CurrentTagsCount { get; set; }
        public int CurrentItemsCount { get; set; }
        
        /// <summary>
        /// Read live, so it grows while processing runs and is frozen after the stop call.
        /// </summary>
        public System.TimeSpan ProcessingTime => mStopwatch.Elapsed;

        public void ProcessingStarted()
        {
            mStopwatch.Start();
        }

        public void ProcesssingStopped()
        {
            mStopwatch.Stop();
        }
    }
}
