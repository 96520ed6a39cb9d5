namespace Connecter
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Threading.Tasks;

  public static class TaskHelper
  {
    /// <summary>
    ///   Instead of having our exceptions swallowed up in a task, this method returns
    ///   any exception that was thrown.
    /// </summary>
    public static async Task<Exception> SafeAwait(Func<Task> asyncDelegate)
    {
      try
      {
        // An exception thrown synchronously by the delegate, before any task exists, is caught
        // here too and returned.
        await asyncDelegate().ConfigureAwait(false);
        return null;
      }
      catch (Exception ex)
      {
        return ex;
      }
    }

    /// <summary>
    ///   Awaits the task created from the given function, returning any exceptions in place.
    /// </summary>
    public static async Task<IEnumerable<Exception>> SafeAwaitTasks(Func<IEnumerable<Task>> func)
    {
      // ToArray starts every wrapper once; enumerating the query again would wrap the tasks a
      // second time.
      Task<Exception>[] tasks = func().Select(t => SafeAwaitTask(t)).ToArray();

      await Task.WhenAll(tasks).ConfigureAwait(false);

      // Each wrapper task ends normally, so WhenAll never throws and Result never blocks; failed
      // tasks yield their exception, successful ones null and are dropped.
      return tasks.Where(t => t.Result != null).Select(t => t.Result).ToArray();
    }

    /// <summary>
    ///   Awaits the given tasks, returning any exceptions in place.
    /// </summary>
    public static async Task<IEnumerable<Exception>> SafeAwaitTasks(IEnumerable<Task> tasks)
    {
      Task<Exception>[] awaitTasks = tasks.Select(t => SafeAwaitTask(t)).ToArray();

      await Task.WhenAll(awaitTasks).ConfigureAwait(false);

      return awaitTasks.Where(t => t.Result != null).Select(t => t.Result).ToArray();
    }

    private static async Task<Exception> SafeAwaitTask(Task task)
    {
      try
      {
        // A cancelled task surfaces as a TaskCanceledException and is returned like any other
        // error.
        await task.ConfigureAwait(false);
        return null;
      }
      catch (Exception ex)
      {
        return ex;
      }
    }
  }
}
