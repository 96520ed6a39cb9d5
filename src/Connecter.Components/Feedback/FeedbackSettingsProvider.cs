/*
 * Reads and writes the feedback settings as JSON through an injected component settings provider,
 * under one fixed key. Failures in either direction are logged on a background task and never
 * reach the caller, and reads then fall back to the default settings.
 */
using System;
using System.ComponentModel.Composition;

namespace Connecter.Components.Feedback
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFeedbackSettingsProvider))]
    public class FeedbackSettingsProvider : IFeedbackSettingsProvider
    {
        private const ushort FeedbackSettingsKey = 2;

        public FeedbackSettings FeedbackSettings {
            get {
                try {
                    return mSettingsProvider.TryGetSettingValueJSON(FeedbackSettingsKey, () => FeedbackSettings.Default());
                } catch (Exception e) {
                    System.Threading.Tasks.Task.Run(() => sybelio.Diagnostics.Log.Error(e, "Error while loading feedback settings"));
                }

                // Reached only when the read threw. The caller gets default settings, so a failed
                // load looks like a missing setting except in the log.
                return FeedbackSettings.Default();
            }
            set {
                try {
                    mSettingsProvider.SetSettingValueJSON(FeedbackSettingsKey, value);
                } catch (Exception e) {
                    // A failed save is logged and swallowed, so the setter gives the caller no
                    // sign that the save failed.
                    System.Threading.Tasks.Task.Run(() => sybelio.Diagnostics.Log.Error(e, "Error while saving feedback settings"));
                }
            }
        }

        private readonly IComponentSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public FeedbackSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            // Runs once per instance. With the NonShared policy, every import builds a new
            // instance and repeats this call on the injected provider.
            mSettingsProvider.Initialize("Feedback");
        }
    }
}
