/*
 * A shared, exported view model registered as WebProductsPanelViewModel, with only an empty
 * constructor.
 */
using Connecter.Composition;
using System.ComponentModel.Composition;

namespace Connecter.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("WebProductsPanelViewModel")]
    internal class WebProductsPanelViewModel : BaseViewModel
    {
        public WebProductsPanelViewModel()
        {

        }
    }
}
