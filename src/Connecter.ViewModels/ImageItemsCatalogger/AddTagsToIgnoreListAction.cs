/*
 * Adds the names of the given tags to the catalogger's ignored-tag list on a thread-pool thread.
 * Names already present are skipped, ignoring case. The settings are then written back through the
 * provider. The working settings and list live in fields shared by ExecuteAsync and its helpers,
 * so one instance serves one run at a time.
 */
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ImageItemsCatalogger
{
    class AddTagsToIgnoreListAction
    {
        readonly IImageItemsCataloggerSettingsProvider mSettingsProvider;
        readonly AddTagsToIgnoreListActionParams mParams;

        ImageItemsCataloggerSettings mSettings;
        List<string> mIgnoredTags;

        public AddTagsToIgnoreListAction(IImageItemsCataloggerSettingsProvider settingsProvider,
            AddTagsToIgnoreListActionParams prms)
        {
            mSettingsProvider = settingsProvider;
            mParams = prms;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(() =>
            {
                mSettings = mSettingsProvider.Settings;

                // ToList makes a new list, so additions do not reach the settings object until
                // TrySaveSettings assigns it.
                mIgnoredTags = mSettingsProvider.Settings.IgnoredTags.ToList();

                foreach (var tag in mParams.Tags)
                {
                    // The check runs against the growing list, so duplicates within Tags are added
                    // once. For example, "Sky" then "sky" keeps only "Sky".
                    if (IsTagIgnored(tag.Name) == false)
                    {
                        mIgnoredTags.Add(tag.Name);
                    }                    
                }

                TrySaveSettings();
            });
        }

        private bool IsTagIgnored(string tagName)
        {
            return mIgnoredTags.Contains(tagName, StringComparer.OrdinalIgnoreCase);
        }

        private void TrySaveSettings()
        {
            try
            {
                // Save failures are logged on a separate task and swallowed, so the task returned
                // by ExecuteAsync still completes successfully.
                mSettings.IgnoredTags = mIgnoredTags;
                mSettingsProvider.Settings = mSettings;
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while saving settings"));
            }
        }
    }

    class AddTagsToIgnoreListActionParams
    {
        public IEnumerable<ITag> Tags { get; private set; }

        public AddTagsToIgnoreListActionParams(IEnumerable<ITag> tags)
        {
            Tags = tags;
        }
    }
}
