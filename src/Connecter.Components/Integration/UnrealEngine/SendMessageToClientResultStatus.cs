/*
 * Outcome of sending a message to a client; Success is the zero default.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal enum SendMessageToClientResultStatus
  {
    Success,
    Failed
  }
}
