/*
 * Wraps the outcome of adding image previews as either a result or an exception. The constructor
 * is private, so Failed and Successful are the only ways to build one.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model.Items
{
  public class AddImagePreviewsAppServiceResult
  {
    public static AddImagePreviewsAppServiceResult Failed(Exception ex)
    {
      return new AddImagePreviewsAppServiceResult(null, ex);
    }

    public static AddImagePreviewsAppServiceResult Successful(AddImagePreviewsResult result)
    {
      return new AddImagePreviewsAppServiceResult(result, null);
    }

    public AddImagePreviewsResult AddImagePreviewsResult { get; private set; }

    /// <summary>
    /// Fault is decided by Exception alone, so a Successful instance holding a null result still
    /// counts as successful.
    /// </summary>
    public bool IsFaulted { get { return this.Exception != null; } }

    public bool IsSuccessful { get { return !this.IsFaulted; } }

    public Exception Exception { get; private set; }

    private AddImagePreviewsAppServiceResult(AddImagePreviewsResult result, Exception ex)
    {
      this.AddImagePreviewsResult = result;
      this.Exception = ex;
    }
  }
}
