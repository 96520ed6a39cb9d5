/*
 * Step lifecycle states: NotStarted (zero), then Starting, Started and Stopped.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum StepStatus
    {
        NotStarted,
        Starting,
        Started,
        Stopped
    }
}
