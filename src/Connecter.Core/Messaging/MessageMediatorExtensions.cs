namespace Connecter.Messaging
{
    using System.Threading.Tasks;
    using System.Windows.Threading;

    
    public static class MessageMediatorExtensions
    {
        /// <summary>
        /// Convenience extension that sends a message to the message mediator.
        /// </summary>
        /// <typeparam name="T">The message type being sent</typeparam>
        /// <param name="messageMediator">The <see cref="IMessageMediator"/> instance for sending the message through.</param>
        /// <param name="message">The message to send.</param>
        /// <returns>A <see cref="Task"/> instance that can be awaited to indicate the completion</returns>
        public static Task SendMessageAsync<T>(this IMessageMediator messageMediator, T message)
        {
            // The send runs as mediator work at Normal dispatcher priority. Await the returned
            // task to know that the send has completed.
            return messageMediator.SendWorkAsync(m => m.SendMessage(message), DispatcherPriority.Normal);
        }
    }
}
