/*
 * A bus message asking for an inter-user message to be processed, carrying either raw text or an
 * already parsed message; the other stays null.
 */
namespace Connecter.Components.InterUserMessaging
{
    public class ProcessInterUserMessage : IMessage
    {
        public string MessageText { get; private set; }
        public IInterUserAppMessage Message { get; private set; }

        public ProcessInterUserMessage(string messsageText)
        {
            MessageText = messsageText;
        }

        public ProcessInterUserMessage(IInterUserAppMessage message)
        {
            Message = message;
        }
    }
}
