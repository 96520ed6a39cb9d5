using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Awaited shutdown step, run in the order given by IOrderable.
    /// </summary>
    public interface IShutdownAction : IOrderable
    {
        Task ExecuteAsync();
    }
}
