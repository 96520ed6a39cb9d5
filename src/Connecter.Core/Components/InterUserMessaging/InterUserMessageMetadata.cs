/*
 * A plain pair of type and body strings; the parameterless constructor lets it be created empty
 * and filled through the setters.
 */
namespace Connecter.Components.InterUserMessaging
{
    public class InterUserMessageMetadata
    {
        public string Type { get; set; }
        public string Body { get; set; }


        public InterUserMessageMetadata() {}

        public InterUserMessageMetadata(string type, string body)
        {
            Type = type;
            Body = body;
        }
    }
}
