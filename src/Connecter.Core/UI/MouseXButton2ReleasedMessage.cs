/*
 * Message reporting a release of mouse XButton2, with its int timestamp.
 */
namespace Connecter.UI
{
    public class MouseXButton2ReleasedMessage
    {
        public int Timestamp { get; private set; }

        public MouseXButton2ReleasedMessage(int timestamp)
        {
            Timestamp = timestamp;
        }
    }
}
