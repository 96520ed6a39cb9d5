/*
 * Integration contract: process pending messages, and start or stop listening.
 */
namespace Connecter.Integration
{
	public interface IIntegrationManager
    {
        void ProcessPendingMessages();

        void StartListening();

        void StopListening();
	}
}
