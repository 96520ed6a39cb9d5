namespace Connecter.Components.TagsExporter
{
    using System.Windows.Input;

    using Connecter.Teamwork;

    /// <summary>
    /// Represents the <see cref="TagsExporter"/> settings.</summary>
    internal class TagsExporterSettings
    {
        #region Fields
        /// <summary>
        /// Identifies the settings section inside the shared workspace settings. Changing it makes
        /// previously stored values unreachable.
        /// </summary>
        private const string SectionID	= "6b1b29f9-ede8-4550-92f0-aa84275fc5c4";
        /// <summary>
        /// Key of the enabled flag within the section. Changing it means the stored flag is no
        /// longer found.
        /// </summary>
        private const ushort IsEnabledSettingKey = 2;

        private ISettingsProvider mSettingsProvider;
        private readonly IHostedTeamworkSharedSettingsProviderFactory mHostedTeamworkSharedSettingsProviderFactory;
        #endregion fields

        #region Properties
        /// <summary>
        /// Gets the <see cref="KeyCombination"/> used to activate the tags exporting action.</summary>
        public KeyCombination KeyCombination
        {
            // The shortcut is fixed at Ctrl+Shift+F1 and is not read from settings.
            get { return KeyCombination.ControlShiftAnd(Key.F1); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Tags Exporter is activated.</summary>
        public bool IsActivated
        {
            // Returns false when no value has been stored yet, so the feature starts disabled.
            get { return mSettingsProvider.TryGetBoolValue(IsEnabledSettingKey, false); }
            set { mSettingsProvider.SetBoolValue(IsEnabledSettingKey, value); }
        }
        #endregion properties

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="TagsExporterSettings"/> class.</summary>
        /// <param name="hostedTeamworkSharedSettingsProviderFactory">The <see cref="IHostedTeamworkSharedSettingsProviderFactory" /> 
        /// used to get an instance of <see cref="ISettingsProvider" />.</param>
        public TagsExporterSettings(IHostedTeamworkSharedSettingsProviderFactory hostedTeamworkSharedSettingsProviderFactory)
        {
            mHostedTeamworkSharedSettingsProviderFactory = hostedTeamworkSharedSettingsProviderFactory;
        }

        /// <summary>
        /// Must be called before IsActivated is read or set, because the settings provider is null
        /// until then. Calling it again switches the settings to the given workspace.
        /// </summary>
        public void Initialize(IHostedTeamworkWorkspace workspace)
        {
            mSettingsProvider = mHostedTeamworkSharedSettingsProviderFactory.CreateSettingsProvider(workspace, SectionID);
        }
        #endregion methods
    }
}
