/*
 * Domain events that carry the port on which a JSON or an XML TCP listener started; the port is
 * set once in the constructor.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Connecter.Integration;
using Connecter.Model;

namespace Connecter.Components.Integration
{
    class JsonTcpListenerStarted : IDomainEvent
    {
        public int Port { get; private set; }
        public JsonTcpListenerStarted(int port)
        {
            Port = port;
        }
    }
    class XmlTcpListenerStarted : IDomainEvent
    {
        public int Port { get; private set; }
        public XmlTcpListenerStarted(int port)
        {
            Port = port;
        }
    }
}
