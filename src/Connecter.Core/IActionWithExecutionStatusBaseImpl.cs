using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// The step both action bases share before running: the status moves from NotRunning to
    /// Running unless a cancel came first.
    /// </summary>
    internal interface IActionWithExecutionStatusBaseImpl
    {
        Task<bool> TryChangeStatusToRunningIfNotCancelledAsync();
    }
}
