/*
 * Holds the directory and file counts filled in by the enumerator, optionally times the run, and
 * logs both when the enumeration ends if logging was requested.
 */
using System.Diagnostics;

namespace Connecter.Model.Items
{
   internal class RepositoryItemsEnumerationStatisticsCollector
   {
      public RepositoryItemsEnumerationStatisticsCollector(string enumerationType, bool monitorTime, bool logStatistics)
      {
         mEnumerationType = enumerationType;
         // Without monitorTime the stopwatch stays null, and both the start and end calls skip
         // timing.
         if (monitorTime)
         {
            mStopWatch = new Stopwatch();
         }
         mLogStatistics = logStatistics;
      }

      public void EnumerationStarted()
      {
         if (mStopWatch != null) { mStopWatch.Start(); }
      }
      public void EnumerationEnded()
      {
         // With logging off, the stopwatch is not stopped either.
         if (mLogStatistics)
         {
            if (mStopWatch != null)
            {
               mStopWatch.Stop();
               sybelio.Diagnostics.Log.Info("EnumerationStatistics: {0} Enumeration time: {1}", this, mStopWatch.Elapsed);
            }
            else
            {
               sybelio.Diagnostics.Log.Info("EnumerationStatistics: {0}", this);
            }
         }
      }

      public override string ToString()
      {
         // The arguments are numbered out of order: {2} is the enumeration type, which is printed
         // first.
         return string.Format("EnumerationType: {2} DirectoriesCount: {0} FilesCount: {1}", DirectoriesCount, FilesCount, mEnumerationType);
      }

      Stopwatch mStopWatch;
      public int FilesCount, DirectoriesCount;
      bool mLogStatistics;
      string mEnumerationType;
   }
}
