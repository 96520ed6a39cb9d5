/*
 * A response to a request to start TCP communication, carrying only whether it was approved. The
 * Rejected and Approved factories give the two fixed outcomes. The parameterless constructor
 * leaves CommunicationApproved false, so such an instance reads as rejected until the property is
 * set.
 */
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    public class StartTcpCommunicationResponse : IMessageResponse
    {
        public static StartTcpCommunicationResponse Rejected()
        {
            return new StartTcpCommunicationResponse(false);
        }

        public static StartTcpCommunicationResponse Approved()
        {
            return new StartTcpCommunicationResponse(true);
        }

        public bool CommunicationApproved {get;set;}

        public StartTcpCommunicationResponse()
        {

        }

        public StartTcpCommunicationResponse(bool communicationApproved)
        {
            CommunicationApproved = communicationApproved;
        }
    }
}
