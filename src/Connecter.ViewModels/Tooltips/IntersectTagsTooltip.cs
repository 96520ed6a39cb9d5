/*
 * Shows a tip once more than one tag is selected, following tag-selection changes from Start until
 * OnStop.
 */
using System;

using System.Linq;

using Connecter.Model;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
    internal class IntersectTagsTooltip : TooltipBase {
        public override UInt16 SettingKey {get{return 12; }}
        private readonly ICurrentStateService mCurrentState;
        
        public IntersectTagsTooltip(ICurrentStateService currentState)
            : base()
        {
            mCurrentState = currentState;
        }
        
        public override void Start()
        {
            mCurrentState.TagsSelection.SelectedTagsChanged += OnTagsSelectionSelectedTagsChangedEventHandler;
        }
        
        protected override void OnStop()
        {
            mCurrentState.TagsSelection.SelectedTagsChanged -= OnTagsSelectionSelectedTagsChangedEventHandler;
        }

        private void OnTagsSelectionSelectedTagsChangedEventHandler(object sender, SelectedTagsChangedEventArgs e)
        {
            // Leaving a multi-tag selection cancels any pending delayed show and hides the tip
            // before the new selection is judged.
            if (e.OldValue.Count() > 1)
            {
                CancelSetVisibility();
                Hide();
            }
            
            // The condition is checked when the delay ends and reads this event's new selection:
            // two tags give true, one gives false.
            SetIsVisibleWithDelay(() => e.NewValue.Count() > 1);
        }
    }
}
