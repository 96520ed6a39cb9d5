/*
 * Empty message type; RevitMessageSender starts a new instance when it receives one.
 */
namespace Connecter.Components.Integration.Revit
{
    class StartNewRevit : IMessage
    {
    }
}
