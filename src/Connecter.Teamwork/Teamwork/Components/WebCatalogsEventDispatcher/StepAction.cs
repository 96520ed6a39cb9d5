/*
 * Control outcomes for a step loop; ContinueLoop is zero, the default.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum StepAction
    {
        ContinueLoop,
        StopLoop,
        StopProcessing,
        SwithToNextStep
    }
}
