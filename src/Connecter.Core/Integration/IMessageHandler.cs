using System;
using System.Threading.Tasks;

namespace Connecter.Integration
{
    /// <summary>
    /// CanHandle is checked first; ExpectedContentBodyType tells the caller which type to
    /// deserialize the body into before HandleAsync.
    /// </summary>
    public interface IMessageHandler
    {
        Boolean CanHandle(MessageMetadata messageMetadata);

        Type ExpectedContentBodyType(MessageMetadata messageMetadata);

        Task<HandleMessageResult> HandleAsync(Message message);
    }
}
