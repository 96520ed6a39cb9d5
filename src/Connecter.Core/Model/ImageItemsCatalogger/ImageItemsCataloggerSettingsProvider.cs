using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.ImageItemsCatalogger
{
    /// <summary>Manages configuration settings for the image items catalogger.</summary>
    public class ImageItemsCataloggerSettingsProvider
    {
        /// <summary>
        /// One provider serves all of the properties below. Initialize binds it to this component's
        /// name.
        /// </summary>
        private readonly IComponentSettingsProvider mSettingsProvider;

        /// <summary>Gets or sets enabled flag.</summary>
        public bool EnableTool
        {
            // When the setting was never stored, this returns false. The other bool getters rely
            // on TryGetBoolValue alone, with no Exists check.
            get { return mSettingsProvider.Exists(ImageItemsCataloggerSettingsKeys.EnableTool) ? mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.EnableTool) : false; }
            set { mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.EnableTool, value); }
        }

        /// <summary>Gets or sets ignore whitespace in names flag.</summary>
        public bool IgnoreWhitespaceInNames
        {
            get { return mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.IgnoreWhitespaceInNames); }
            set { mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.IgnoreWhitespaceInNames, value); }
        }

        /// <summary>Gets or sets uppercase first letter in tag names flag.</summary>
        public bool UppercaseFirstLetterInTagNames
        {
            get { return mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.UppercaseFirstLetterInTagNames); }
            set { mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.UppercaseFirstLetterInTagNames, value); }
        }

        /// <summary>Gets or sets value indicating whether keywords are used as tag paths.</summary>
        public bool ParseKeywordAsTagPath
        {
            get { return mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.ParseKeywordAsTagPath); }
            set { mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.ParseKeywordAsTagPath, value); }
        }

        /// <summary>Gets or sets parent tag name.</summary>
        public string ParentTagName
        {
            get { return mSettingsProvider.TryGetStringValue(ImageItemsCataloggerSettingsKeys.ParentTagName); }
            set { mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.ParentTagName, value); }
        }

        /// <summary>Gets or sets image extensions.</summary>
        public IEnumerable<string> ImageExtensions
        {
            get
            {
                string value = mSettingsProvider.TryGetStringValue(ImageItemsCataloggerSettingsKeys.ImageExtensions);
                // All extensions are kept in one ';'-joined string. For example, ".jpg;.png" reads
                // back as two entries. A missing or empty value gives an empty sequence, and an
                // extension that itself contains ';' would be split in two.
                return StringUtil.IsNullOrEmpty(value) ? Enumerable.Empty<string>() : value.Split(';');
            }
            // The setter joins the values with the same ';' separator that the getter splits on,
            // so the two must stay in step.
            set { mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.ImageExtensions, StringUtil.ToString(value, ';')); }
        }

        /// <summary>Indicates wheter subfolders are catalogged.</summary>
        public bool IncludeSubrepositories
        {
            get { return mSettingsProvider.TryGetBoolValue(ImageItemsCataloggerSettingsKeys.IncludeSubrepositories); }
            set { mSettingsProvider.SetBoolValue(ImageItemsCataloggerSettingsKeys.IncludeSubrepositories, value); }
        }

        /// <summary>Gets or sets value indicating whether all folders in repository or only folders defined by variables are catalogged.</summary>
        /// <remarks>Variables can be either the whole repository paths or parts of the paths.</remarks>
        public ImageItemsCataloggerRepositoryMode RepositoryMode
        {
            // AllFolders is used when nothing is stored. The value is written as the enum member's
            // name, so renaming a member makes previously stored values unreadable.
            get { return mSettingsProvider.Exists(ImageItemsCataloggerSettingsKeys.RepositoryMode) ? mSettingsProvider.TryGetEnumValue<ImageItemsCataloggerRepositoryMode>(ImageItemsCataloggerSettingsKeys.RepositoryMode) : ImageItemsCataloggerRepositoryMode.AllFolders; }
            set { mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.RepositoryMode, value.ToString()); }
        }

        /// <summary>Initializes instance of <see cref="ImageItemsCataloggerSettingsProvider"/> class.</summary>
        /// <param name="settingsProvider">Settings provider.</param>
        public ImageItemsCataloggerSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            // The provider is stored without a null check.
            mSettingsProvider = settingsProvider;
        }

        /// <summary>Initializes the settings provider.</summary>
        public void Initialize()
        {
            // The version is written only when no version exists yet. A later version number never
            // overwrites it, so the stored value records the version that was first initialized.
            mSettingsProvider.Initialize(ImageItemsCataloggerDescriptor.ComponentName);

            // if version doesn't exist, then store it in the settings databse
            if (!mSettingsProvider.Exists(ImageItemsCataloggerSettingsKeys.Version))
                mSettingsProvider.SetStringValue(ImageItemsCataloggerSettingsKeys.Version, ImageItemsCataloggerDescriptor.Version.ToString());
        }
    }
}
