/*
 * Outcome of an action; None is zero, the default value.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    enum ActionResult
    {
        None,
        Stop,
        Success,
        Failed
    }
}
