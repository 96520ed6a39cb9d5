/*
 * Holds the message describing a failed action, fixed at construction.
 */
namespace Connecter.Model
{
  public class MatFileActionError
  {
    public string Message { get; private set; }

    public MatFileActionError(string message)
    {
      this.Message = message;
    }
  }
}
