/*
 * Domain event carrying an inter-user app message that has been processed.
 */
namespace Connecter.Components.InterUserMessaging {
    using System.Linq.Expressions;

    public class InterUserMessageProcessed : IDomainEvent {

        public IInterUserAppMessage Message { get; private set; }

        public InterUserMessageProcessed(IInterUserAppMessage message) {
            this.Message = message;
        }

    }

}
