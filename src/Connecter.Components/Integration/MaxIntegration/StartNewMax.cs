/*
 * Message and start data asking for a new Max instance.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class StartNewMax : IMessage, IDedicatedInstanceStarterAdditionalData
    {
        public bool AddDevOptions { get; set; }
    }
}
