/*
 * Shows a tip only while both the file details panel and the manage-external-files button are
 * visible. It listens to the shared UIState between Start and OnStop.
 */
using System;

using System.ComponentModel;

using Connecter;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
    internal class ManageExternalFilesTooltip : TooltipBase {
        public override UInt16 SettingKey {get{return 1; }}
        private readonly UIState mUIState = UIState.Instance;
        
        public override void Start()
        {
            mUIState.PropertyChanged += OnUIStatePropertyChangedEventHandler;
        }
        
        protected override void OnStop()
        {
            mUIState.PropertyChanged -= OnUIStatePropertyChangedEventHandler;
        }
        
        private void OnUIStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIState.IsManageExternalFilesButtonVisible)
            || e.PropertyName == nameof(UIState.IsFileDetailsPanelVisible))
            {
                // If either flag turns false, the tip hides at once; changes to other property
                // names are ignored.
                if (!mUIState.IsFileDetailsPanelVisible || !mUIState.IsManageExternalFilesButtonVisible)
                {
                    Hide();
                    return;
                }
            
                // Both flags are checked again when the delay ends, so a change during the delay
                // keeps the tip hidden.
                SetIsVisibleWithDelay(() => mUIState.IsFileDetailsPanelVisible && mUIState.IsManageExternalFilesButtonVisible);
            }
        }
    }
}
