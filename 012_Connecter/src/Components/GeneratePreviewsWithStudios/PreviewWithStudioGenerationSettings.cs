namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System;

    using Connecter.Extensibility;
    using Connecter.Model;

    public class PreviewWithStudioGenerationSettings : IPreviewWithStudioGenerationSettings, IObjectWithSettings {

        /// <summary>
        /// The constructor applies this value, so new settings time out after 20 minutes.
        /// </summary>
        public const int DefaultTimeoutIntervalInMinutes = 20;

        public bool IgnoreMissingExternalFilesWarnings { get; set; }

        public bool IgnoreMissingPluginsWarnings { get; set; }

        public int TimeoutIntervalInMinutes { get; set; }

        #region IPreviewWithStudioGenerationSettings Implementation

        /// <summary>
        /// Minutes are converted on each read, so 20 gives 00:20:00. Zero or negative values pass
        /// through unchanged.
        /// </summary>
        TimeSpan IPreviewWithStudioGenerationSettings.TimeoutInterval {
            get => TimeSpan.FromMinutes(this.TimeoutIntervalInMinutes);
        }

        #endregion

        public PreviewWithStudioGenerationSettings() {
            this.TimeoutIntervalInMinutes = DefaultTimeoutIntervalInMinutes;
        }

    }

}
