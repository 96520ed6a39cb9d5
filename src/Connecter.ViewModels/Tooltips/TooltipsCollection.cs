using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Tooltips;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Tooltips
{
    /// <summary>
    /// The getting-started tips of one session. A tip's setting (by its SettingKey) stays true
    /// until the tip has been shown and finished; tips whose setting is false are not added. A
    /// tip added with a property name shows and hides through that bool property of the owner
    /// view model; a finished tip is marked as viewed, its setting set to false, and removed.
    /// </summary>
    internal class TooltipsCollection
    {
        private readonly BaseViewModel mOwner;
        private readonly IComponentSettingsProvider mSettingsProvider;
        private readonly Dictionary<ITooltip, string> mTooltips = new Dictionary<ITooltip, string>();
        private readonly List<ITooltipGroup> mGroups = new List<ITooltipGroup>();

        public TooltipsCollection(BaseViewModel owner, IComponentSettingsProvider settingsProvider)
        {
            mOwner = owner;
            mSettingsProvider = settingsProvider;
        }

        /// <summary>
        /// visibilityPropertyName may be null when the owner has no property for the tip (its
        /// view follows the tip some other way).
        /// </summary>
        public void AddIfNotViewed(ITooltip tooltip, string visibilityPropertyName)
        {
            if (IsViewed(tooltip))
            {
                tooltip.MarkAsAlreadyViewed();
                return;
            }

            mTooltips[tooltip] = visibilityPropertyName;
        }

        public void AddNonViewedTooltips(IEnumerable<ITooltip> tooltips)
        {
            foreach (var tooltip in tooltips)
            {
                AddIfNotViewed(tooltip, null);
            }
        }

        /// <summary>
        /// A group starts its own tips; those of its tips already viewed are marked so.
        /// </summary>
        public void AddGroups(IEnumerable<ITooltipGroup> groups)
        {
            foreach (var group in groups)
            {
                foreach (var tooltip in group.Tooltips)
                {
                    if (IsViewed(tooltip))
                    {
                        tooltip.MarkAsAlreadyViewed();
                    }
                    else
                    {
                        tooltip.Finished += OnTooltipFinishedEventHandler;
                    }
                }

                mGroups.Add(group);
            }
        }

        public void StartTooltips()
        {
            foreach (var tooltip in mTooltips.Keys.ToArray())
            {
                tooltip.IsVisibleChanged += OnTooltipIsVisibleChangedEventHandler;
                tooltip.Finished += OnTooltipFinishedEventHandler;
                tooltip.Start();
            }

            foreach (var group in mGroups)
            {
                group.Start();
            }
        }

        /// <summary>
        /// Stops (and so finishes) every tip of type T still in the collection.
        /// </summary>
        public void StopTooltipWithType<T>() where T : ITooltip
        {
            foreach (var tooltip in mTooltips.Keys.OfType<T>().ToArray())
            {
                tooltip.Stop();
            }
        }

        private bool IsViewed(ITooltip tooltip)
        {
            return tooltip.IsAlreadyViewed || !mSettingsProvider.TryGetBoolValue(tooltip.SettingKey, true);
        }

        private void OnTooltipIsVisibleChangedEventHandler(object sender, EventArgs e)
        {
            var tooltip = (ITooltip)sender;
            string propertyName;
            if (mTooltips.TryGetValue(tooltip, out propertyName) && propertyName != null)
            {
                mOwner.GetType().GetProperty(propertyName).SetValue(mOwner, tooltip.IsVisible);
            }
        }

        private void OnTooltipFinishedEventHandler(object sender, EventArgs e)
        {
            var tooltip = (ITooltip)sender;
            tooltip.Finished -= OnTooltipFinishedEventHandler;
            tooltip.IsVisibleChanged -= OnTooltipIsVisibleChangedEventHandler;
            mTooltips.Remove(tooltip);

            tooltip.MarkAsAlreadyViewed();
            try
            {
                mSettingsProvider.SetBoolValue(tooltip.SettingKey, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving that a tooltip was viewed");
            }
        }
    }
}
