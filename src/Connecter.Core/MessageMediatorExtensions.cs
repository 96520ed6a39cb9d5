using System.Windows.Threading;
using System.Threading.Tasks;
using Connecter.Messaging;

namespace Connecter
{
    public static class MessageMediatorExtensions
    {
        /// <summary>
        /// Queues a typed message send through the mediator's work dispatch at Normal dispatcher
        /// priority and returns the resulting task.
        /// </summary>
        public static Task SendMessageAsync<T>(this IMessageMediator messageMediator, T message)
        {
            return messageMediator.SendWorkAsync(m => m.SendMessage<T>(message), DispatcherPriority.Normal);
        }
    }
}
