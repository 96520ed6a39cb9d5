/*
 * Read-only message log that also exposes its entries and logs a message read from a stream using
 * the supplied integration message serializer.
 */
namespace Connecter.Components.Integration
{
  using System.Collections.Generic;
  using System.IO;

  using Connecter.Components.MessageLogViewer;
  using Connecter.Integration;

  internal interface IIntegrationMessageLogger : IReadOnlyMessageLog
  {
    IEnumerable<MessageLogEntry> Messages { get; }

    void LogMessage(Stream stream, IIntegrationMessageSerializer serializer);
  }
}
