/*
 * Contract for a dispatcher step with a type and status; StatusChanged reports the old and new
 * StepStatus values.
 */
using sybelio;

using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface IStep
    {
        StepType Type { get; }
        StepStatus Status { get; }
        Task OnSwitchedToAsync();
        void Proceed();
        void Stop();
        event OldNewValueEventHandler<StepStatus> StatusChanged;
    }
}
