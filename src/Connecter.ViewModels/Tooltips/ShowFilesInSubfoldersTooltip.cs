/*
 * Shows a subfolders tip when the selected repository has children but its
 * show-files-in-subfolders option is off, reacting to repository changes between Start and OnStop.
 */
using System;

using Connecter.Model;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
    internal class ShowFilesInSubfoldersTooltip : TooltipBase {
        public override UInt16 SettingKey {get{return 3; }}
        private readonly ICurrentStateService mCurrentState;
        
        public ShowFilesInSubfoldersTooltip(ICurrentStateService currentState)
            : base()
        {
            mCurrentState = currentState;
        }

        public override void Start()
        {
            mCurrentState.SelectedRepositoryChanged += OnSelectedRepositoryChangedEventHandler;
        }
        
        protected override void OnStop()
        {
            mCurrentState.SelectedRepositoryChanged -= OnSelectedRepositoryChangedEventHandler;
        }
        
        private void OnSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
        {
            // Switching away from a repository cancels a pending show and hides the tip; the first
            // selection has no old value and skips this.
            if (e.OldValue != null)
            {
                CancelSetVisibility();
                Hide();
            }
            
            // Checked when the delay ends against this event's new repository; a null selection or
            // one with no children gives false.
            SetIsVisibleWithDelay(() => e.NewValue != null
                                        && e.NewValue.ChildrenCount > 0
                                        && !e.NewValue.ShowFilesInSubfolders.IsEnabled);
        }
    }
}
