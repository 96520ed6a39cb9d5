using Connecter.Model;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A command a background process offers to the user (for example in its drop-down).
    /// </summary>
    public interface IBackgroundProcessCommand : ICommonCommand<CommandStatus>
    {
    }
}
