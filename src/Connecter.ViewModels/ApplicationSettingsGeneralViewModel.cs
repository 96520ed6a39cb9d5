/*
 * Builds the list of settings shown on the general settings page and exposes it as a sorted view.
 * The constructor stores the imported services, creates the backing collection and its sorted
 * view, and then calls Initialize. Initialize adds two built-in settings bound to the settings
 * manager, then one view model for each setting of each imported descriptor. The view sorts by
 * ordering priority and then by title, so the order in which items are added does not decide the
 * order shown.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Messaging;
using Connecter.Model;
using sybelio.Collections;
using System.Windows.Data;
using Connecter.Composition;
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using System.Linq.Expressions;
using sybelio.Linq;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared makes the container create a new instance for each import instead of reusing one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ApplicationSettingsGeneralViewModel")]
    internal class ApplicationSettingsGeneralViewModel : BaseViewModel
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessanger;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ISettingsDescriptor[] mSettingsDescriptors;

        private bool mIsInitialized;

        private readonly ObservableCollectionEx<SettingViewModelBase> mSettings;
        private readonly ListCollectionView mSettingsCollectionView;

        public System.ComponentModel.ICollectionView Settings => mSettingsCollectionView;

        [ImportingConstructor]
        public ApplicationSettingsGeneralViewModel(
            ISettingsManager settingsManager, 
            IMessageMediator messanger,
            IRepositoriesManager reposManager,
            [ImportMany]
            IEnumerable<ISettingsDescriptor> settingsDescriptors)
        {
            mSettingsManager = settingsManager;
            mMessanger = messanger;
            mRepositoriesManager = reposManager;

            mSettings = new ObservableCollectionEx<SettingViewModelBase>();

            mSettingsCollectionView = new ListCollectionView(mSettings);
            // The comparer is set before Initialize adds any items, so the view keeps the items
            // sorted as they arrive.
            mSettingsCollectionView.CustomSort = new SettingViewModelComparer();

            // Copied to an array so the imported sequence is enumerated only once, when Initialize
            // loops over it.
            mSettingsDescriptors = settingsDescriptors.ToArray();

            Initialize();
        }

        private void Initialize()
        {
            mIsInitialized = true;

            // The PropertyInfo is looked up by name on the runtime type of the settings manager.
            // The lambda only supplies that name, and the setting is then read and written through
            // reflection.
            mSettings.Add(new BooleanSettingViewModel(
                new SettingDescriptor(
                    "Show sample products",
                    "Show sample products that come preinstalled with Connecter", 
                    mSettingsManager, 
                    mSettingsManager.GetType().GetProperty(ExpressionsUtils.GetPropertyName(() => mSettingsManager.ShowSampleProducts)))));

            mSettings.Add(new IntegerSettingViewModel(
                new SettingDescriptor(
                    "Thumbnails size",
                    "The maximum size for files thumbnails is 400x400. For a maximum performance we recommend to stick with the default size (256x256) or a lower. Increasing the size of the thumbnails could greatly affect Connecter’s speed.",
                    mSettingsManager,
                    mSettingsManager.GetType().GetProperty(ExpressionsUtils.GetPropertyName(() => mSettingsManager.ItemThumbnailsMaxSize)))));

            foreach (var settingsDescriptor in mSettingsDescriptors)
            {
                // The factory returns null for property types other than bool and int, and those
                // results are dropped here.
                var vms = from d in settingsDescriptor.Settings
                          select SettingsViewModelsFactory.Create(d) into v
                          where v != null
                          select v;

                foreach (var vm in vms)
                    mSettings.Add(vm);
            }
        }
    }
}
