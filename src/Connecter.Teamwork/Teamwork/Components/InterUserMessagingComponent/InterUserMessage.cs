/*
 * Envelope for one message: Type holds a class name and Body holds that object's JSON, both filled
 * in by InterUserMessageSerializer.
 */
namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    class InterUserMessage
    {
        public string Type { get; set; }
        public string Body { get; set; }

        public InterUserMessage() { }
        public InterUserMessage(string type, string body)
        {
            Type = type;
            Body = body;
        }
    }
}
