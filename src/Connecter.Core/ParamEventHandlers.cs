/*
 * Declares four event delegates for params, covering value changing, value changed, adding and
 * removing. Each takes a sender and its own event-args type.
 */
namespace Connecter
{
    public delegate void ParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e);

    public delegate void ParamValueChangingEventHandler(object sender, ParamValueChangingEventArgs e);

    public delegate void ParamsAddedEventHandler(object sender, ParamAddedEventArgs e);

    public delegate void ParamsRemovedEventHandler(object sender, ParamRemovedEventArgs e);
}
