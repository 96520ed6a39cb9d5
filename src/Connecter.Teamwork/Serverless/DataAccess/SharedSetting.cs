namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Represents a shared setting stored in a <see cref="SharedServerlessSettingsProvider" />
    /// </summary>
    internal class SharedSetting
    {
        /// <summary>
        /// Gets or sets setting ID.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets section ID of the shared setting.
        /// </summary>
        public string SectionID { get; set; }

        /// <summary>
        /// Gets or sets unique key of the setting.
        /// </summary>
        public int SettingKey { get; set; }

        /// <summary>
        /// Gets or sets value of the setting.
        /// </summary>
        public string Value { get; set; }
    }
} // namespace Connecter.Teamwork.Serverless.DataAccess
