/*
 * Incoming body of an ErrorWhileReceivingData integration message; ToClientSession packs its two
 * GUIDs into a ClientSessionDetails.
 */
using System;

namespace Connecter.Components.Integration
{
    class ErrorWhileReceivingDataDTO
    {
        public Guid ClientGuid { get; set; }
        public Guid SessionGuid { get; set; }

        public ClientSessionDetails ToClientSession()
        {
            return new ClientSessionDetails(this.ClientGuid, this.SessionGuid);
        }
    }
}
