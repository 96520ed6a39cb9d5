/*
 * Reports whether an action may run on an item, with a message when it may not.
 */
namespace Connecter.Model.Items
{
  public class CanExecutionActionOnItemResult
  {
    /// <summary>
    /// One shared instance serves every positive answer and has a null ErrorMessage, while
    /// CannotExecute builds a new instance on each call.
    /// </summary>
    public static readonly CanExecutionActionOnItemResult CanExecute = new CanExecutionActionOnItemResult(CanExecutionActionOnItemStatus.CanExecute, null);
    public static CanExecutionActionOnItemResult CannotExecute(string errorMessage)
    {
      return new CanExecutionActionOnItemResult(CanExecutionActionOnItemStatus.CannotExecute, errorMessage);
    }

    public CanExecutionActionOnItemStatus Status { get; private set; }
    public string ErrorMessage { get; private set; }

    private CanExecutionActionOnItemResult(CanExecutionActionOnItemStatus status, string errorMessage)
    {
      this.Status = status;
      this.ErrorMessage = errorMessage;
    }
  }
}
