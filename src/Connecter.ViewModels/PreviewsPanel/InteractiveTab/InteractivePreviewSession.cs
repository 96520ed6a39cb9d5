/*
 * Pairs a previewed asset with the parameter set its loaded scene exposes; both values are fixed
 * once the constructor has run.
 */
namespace Connecter.ViewModels.PreviewsPanel.InteractiveTab
{
    using Connecter.Model.BusinessObjects;

    internal class InteractivePreviewSession
    {
        public IBaseItem Asset { get; private set; }
        public IParameterSet Parameters { get; private set; }
        public InteractivePreviewSession(IBaseItem asset, IParameterSet parameters)
        {
            Asset = asset; Parameters = parameters;
        }
    }
}
