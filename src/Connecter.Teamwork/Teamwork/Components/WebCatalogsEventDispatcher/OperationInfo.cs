/*
 * Mutable status record for an operation, holding an optional start time, a status message and the
 * current action, with a constructor that seeds just the message.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using System;
    using Connecter.Components.WebCatalogsEventsDispatcher;

    internal class OperationInfo : IOperationInfo
    {
        public DateTime? StartTime { get; set; }

        public string StatusMessage { get; set; }

        public string CurrentAction { get; set; }

        public OperationInfo()
        {
        }

        public OperationInfo(string statusMessage)
        {
            StatusMessage = statusMessage;
        }
    }
}
