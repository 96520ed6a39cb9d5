/*
 * A command on the parameters tab that asks the tab's materials service to export maps for the
 * current session's asset file and parameter set.
 */
namespace Connecter.ViewModels.PreviewsPanel.InteractivePreviewParametersTab
{
    internal class ExportSbsarMapsViewModelCommand : ViewModelCommand
    {
        private readonly InteractivePreviewParametersTabViewModel mParametersTabViewModel;
        public ExportSbsarMapsViewModelCommand(InteractivePreviewParametersTabViewModel parametersTabViewModel)
            : base("Export PBR Textures", true)
        {
            IconConfiguration = new IconConfiguration("FolderIconGeometry");
            mIsVisible = false;
            mParametersTabViewModel = parametersTabViewModel;
        }
        protected override void OnRefreshProperties()
        {
            // The command is hidden while the tab has no parameter set or its set holds zero
            // parameters, so it shows only once a loaded asset exposes at least one parameter.
            IsVisible = mParametersTabViewModel.Parameters != null && mParametersTabViewModel.Parameters.ParametersCount > 0;
        }
        protected override void ExecuteCommand()
        {
            var session = mParametersTabViewModel.Session;
            mParametersTabViewModel.SubstanceMaterialsService.ExportMapsAsync(session.Asset.FilePath, session.Parameters);
        }
    }
}
