/*
 * Carries the application name, the dedicated instance name, the requester ID and the message
 * format of a dedicated instance, none of which change after construction.
 */
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    internal class DedicatedInstanceInfo
    {
        public string RequesterID { get; private set; }
        public MessageFormat MessageFormat { get; private set; }
        public string ApplicationName { get; private set; }
        public string InstanceName { get; private set; }

        /// <summary>
        /// The parameter order differs from the property order, and the second argument is stored
        /// in InstanceName.
        /// </summary>
        public DedicatedInstanceInfo(string applicationName, string dedicatedInstanceName, string requesterID, MessageFormat messageFormat)
        {
            this.RequesterID = requesterID;
            this.ApplicationName = applicationName;
            this.MessageFormat = messageFormat;
            this.InstanceName = dedicatedInstanceName;
        }

    }
}
