/*
 * Wraps an outgoing payload with a type name and either a newly generated Guid or one the caller
 * supplies.
 */
using Connecter;

namespace Connecter.Components.Integration
{
    internal class IntegrationMessage
    {
        public static IntegrationMessage FromObject(object message)
        {
            // Type is the runtime class name without its namespace, so an instance of Foo.Bar gets
            // "Bar"; a null message throws.
            return new IntegrationMessage(message.GetType().Name, message);
        }

        public string Guid { get; private set; }
        public string Type { get; private set; }
        public object Payload { get; private set; }

        public IntegrationMessage()
        {
        }

        public IntegrationMessage(string type, object payload)
            : this(GuidGenerator.NewStringGuid(false), type, payload)
        {
        }

        public IntegrationMessage(string guid, string type, object payload)
        {
            Guid = guid;
            Type = type;
            Payload = payload;
        }
    }
}
