/*
 * Gathers every exported IObjectWithSettings part through MEF and exposes them as one list for a
 * preferences screen.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;
using Connecter.Extensibility;

namespace Connecter.ViewModels
{
    [ExportViewModel("PreferencesViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class PreferencesViewModel : BaseViewModel, IObjectWithSettingsList
    {
        public IEnumerable<IObjectWithSettings> Objects { get; private set; }

        [ImportingConstructor]
        public PreferencesViewModel([ImportMany] IEnumerable<IObjectWithSettings> settingsDescriptors)
		{
            // Copied to an array, so the list is fixed once it has been built.
            Objects = settingsDescriptors.ToArray();
		}
    }
}
