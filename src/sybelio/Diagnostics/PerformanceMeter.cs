/*
 * Times a block of code. Measure starts a stopwatch and returns the meter as an IDisposable, and
 * disposing it, typically at the end of a using block, stops the watch. It then writes "what -
 * elapsed" to Log.Debug, Debug.WriteLine or both, as PrintOptions selects.
 */
using System;
using System.Diagnostics;


namespace sybelio.Diagnostics
{
  public class PerformanceMeter : IDisposable
  {
    
    /// <summary>
    /// The values combine bitwise: Both is Output | Log, so each HasFlag check below matches its
    /// own bit in Both.
    /// </summary>
    [Flags]
    public enum PrintOptions
    {
      Output = 0x1,
      Log = 0x2,
      Both = 0x3
    }

    //
    //
    //

    private Stopwatch mWatch = null;

    private readonly string mWhatIsMeasured = null;

    private readonly PrintOptions mPrintOps = PrintOptions.Log;

    //
    //
    //

    private PerformanceMeter(string what, PrintOptions printOps)
    {
      this.mWatch = Stopwatch.StartNew();
      this.mWhatIsMeasured = what;
      this.mPrintOps = printOps;
    }
    
    //
    //
    //

    public static IDisposable Measure(string what, PrintOptions printOps = PrintOptions.Log)
    {
      return new PerformanceMeter(what, printOps);
    }

    private void PrintElapsedTime(TimeSpan time)
    {
      // TimeSpan's default format is used, e.g. "Load - 00:00:01.2500000" for 1.25 seconds.
      string msg = mWhatIsMeasured + " - " + time.ToString();
      
      if (mPrintOps.HasFlag(PrintOptions.Log))
      {
        Log.Debug(msg); 
      }

      if (mPrintOps.HasFlag(PrintOptions.Output))
      {
        Debug.WriteLine(msg);
      }
    }

    //
    //
    //

    public void Dispose()
    {
      // Measure
      mWatch.Stop();

      TimeSpan elapsedTime = mWatch.Elapsed;
      mWatch = null;

      PrintElapsedTime(elapsedTime);
    }
  }
}
