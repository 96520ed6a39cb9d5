/*
 * Exposes the image catalogger component's settings as typed properties, each reading and writing
 * one key of an injected component settings provider. Initialize binds that provider to the
 * component name, and it writes the component version only when none is stored yet. None of the
 * properties calls Initialize themselves. Values that are not plain text are stored as strings:
 * image extensions are joined by semicolons, and the repository mode is stored by its enum name.
 */
using System;
using System.Linq;

namespace Connecter.Components.ImageItemsCatalogger
{
    public class ImageItemsCataloggerSettingsProvider
    {
        private readonly IComponentSettingsProvider mSettingsProvider;

        public bool IgnoreWhitespaceInNames
        {
            get => mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.IgnoreWhitespaceInNames);
            set => mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.IgnoreWhitespaceInNames, value);
        }

        public bool UppercaseFirstLetterInTagNames
        {
            get => mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.UppercaseFirstLetterInTagNames);
            set => mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.UppercaseFirstLetterInTagNames, value);
        }

        public bool ParseKeywordAsTagPath
        {
            get => mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.ParseKeywordAsTagPath);
            set => mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.ParseKeywordAsTagPath, value);
        }

        public string ParentTagName
        {
            get => mSettingsProvider.TryGetStringValue(ImageItemsCataloggerSettingsKeys.ParentTagName);
            set => mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.ParentTagName, value);
        }

        public System.Collections.Generic.IEnumerable<string> ImageExtensions
        {
            get
            {
                var values = mSettingsProvider.TryGetStringValue(ImageItemsCataloggerSettingsKeys.ImageExtensions);

                // Null or empty stored text gives an empty sequence, rather than the single empty
                // entry that Split would return for an empty string.
                if (StringUtil.IsNullOrEmpty(values)) return Enumerable.Empty<string>();

                // Nothing is trimmed and empty entries are kept. For example, "jpg;;png" yields
                // three items, the middle one empty.
                return values.Split(';');
            }
            // Stored with ';' between items, the same separator the getter splits on.
            set => mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.ImageExtensions, StringUtil.ToString(value, ';'));
        }

        public ImageItemsCataloggerRepositoryMode RepositoryMode
        {
            get
            {
                // Checked first, so an unset key gives AllFolders instead of whatever the enum
                // read returns for an absent value.
                if (!mSettingsProvider.Exists(ImageItemsCataloggerSettingsKeys.RepositoryMode))
                {
                    // by default - all folders mode
                    return ImageItemsCataloggerRepositoryMode.AllFolders;
                }

                return mSettingsProvider.TryGetEnumValue<ImageItemsCataloggerRepositoryMode>(ImageItemsCataloggerSettingsKeys.RepositoryMode);
            }
            // Saved as the member name text, for example "AllFolders", not as a number.
            set => mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.RepositoryMode, value.ToString());
        }

        public bool IncludeSubrepositories
        {
            get => mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.IncludeSubrepositories);
            set => mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.IncludeSubrepositories, value);
        }

        public ImageItemsCataloggerSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public void Initialize()
        {
            mSettingsProvider.Initialize(ImageItemsCataloggerDescriptor.ComponentName);

            // Writes the version only when it is absent, so a version that is already stored is
            // kept on later calls.
            if (!mSettingsProvider.Exists(ImageItemsCataloggerSettingsKeys.Version))
            {
                mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.Version, ImageItemsCataloggerDescriptor.Version.ToString());
            }
        }
    }
}
