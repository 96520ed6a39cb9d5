/*
 * Backs a what's-new dialog. It builds a fixed list of entries, exposes version and build-date
 * text for display, and offers two commands that both ask the view to close through CloseRequest.
 * The NonShared policy gives each import its own instance, so the entries and version strings are
 * computed once per dialog in the constructor.
 */
using System;

using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Data;
using System.Windows.Input;

using sybelio.Presentation.WPF.Commands;

using Connecter;
using Connecter.Composition;
using Connecter.ViewModels;

namespace Connecter.Components.WhatsNew {
    [ExportViewModel("WhatsNewViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WhatsNewViewModel : BaseViewModel, ICloseRequestViewModel {
        private readonly ViewModelRequest mCloseRequest;
        private ListCollectionView mEntries;
        public IViewModelRequest CloseRequest {get{return mCloseRequest; }}
        
        public ICollectionView Entries {get{return mEntries; }}
        
        public string CurrentVersion { get; private set; }
        public string BuildDate { get; private set; }
        public string CurrentVersionShort { get; private set; }
        
        private readonly DelegateCommand mLearnMoreCommand;
        public ICommand LearnMoreCommand {get { return mLearnMoreCommand; } }
        
        private void LearnMoreAction()
        {
            // The dialog is asked to close first and the page is opened after; the close command
            // shares the same close request.
            mCloseRequest.Raise();
            WindowsUtils.TryOpenUrl("https://lp.example/connecter5");
        }
        
        private readonly DelegateCommand mCloseWhatsNewCommand;
        public ICommand CloseWhatsNewCommand {get { return mCloseWhatsNewCommand; } }
        
        private void CloseWhatsNewAction()
        {
            mCloseRequest.Raise();
        }
        
        [ImportingConstructor]
        public WhatsNewViewModel(IApplicationInfoProvider applicationInfoProvider)
        {
            mCloseRequest = new ViewModelRequest(this);
            
            mLearnMoreCommand = new DelegateCommand(LearnMoreAction);
            mCloseWhatsNewCommand = new DelegateCommand(CloseWhatsNewAction);
            
            // The entry list is created once here. Wrapping it in a ListCollectionView lets the
            // view sort, filter or track the current entry without changing the list itself.
            mEntries = new ListCollectionView(WhatsNewSettings.CreateEntries());
            
            CurrentVersion = applicationInfoProvider.Version.ToString();
            CurrentVersionShort = applicationInfoProvider.Version.ToString(2);
            BuildDate = applicationInfoProvider.BuildDate.ToConnecterDate();
        }
    }
}
