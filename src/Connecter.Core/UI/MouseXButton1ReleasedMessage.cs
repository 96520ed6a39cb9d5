/*
 * Message reporting a release of mouse XButton1, with its int timestamp.
 */
namespace Connecter.UI
{
    public class MouseXButton1ReleasedMessage
    {
        public int Timestamp { get; private set; }

        public MouseXButton1ReleasedMessage(int timestamp)
        {
            Timestamp = timestamp;
        }
    }
}
