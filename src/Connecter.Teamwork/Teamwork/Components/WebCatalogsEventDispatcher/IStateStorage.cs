/*
 * Declares asynchronous persistence of a dispatcher's progress: the last event ID, an optional
 * step state, and an optional step error that can be saved or cleared.
 */
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal interface IStateStorage
    {
        Task<long> GetLastEventIDAsync();

        Task<StepState?> GetStepStateAsync();

        Task<StepError?> GetStepErrorAsync();

        Task SaveStepStateAsync(StepState state);

        Task SaveStepErrorAsync(StepError error);

        Task ClearStepErrorAsync();

        Task SaveLastEventIDAsync(long lastEventID);
    }
}
