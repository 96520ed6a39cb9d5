/*
 * Message and response types for a ping; neither carries any data.
 */
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    public class Ping
    {
    }

    public class PingResponse : IMessageResponse
    {
    }
}
