/*
 * User-editable options for generating previews with studios: two switches that suppress warnings
 * about missing external files and missing plugins, and a timeout kept in whole minutes.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System;

    using Connecter.Extensibility;
    using Connecter.Model;

    public class PreviewWithStudioGenerationSettings : IPreviewWithStudioGenerationSettings, IObjectWithSettings {

        public const int DefaultTimeoutIntervalInMinutes = 20;

        [DynamicAttributeDescriptor("Ignore missing external files warnings", 1d)]
        public bool IgnoreMissingExternalFilesWarnings { get; set; }

        [DynamicAttributeDescriptor("Ignore missing plugins warnings", 2d)]
        public bool IgnoreMissingPluginsWarnings { get; set; }

        [DynamicAttributeDescriptor("Timeout (minutes)", 3d)]
        public int TimeoutIntervalInMinutes { get; set; }

        #region IPreviewWithStudioGenerationSettings Implementation

        /// <summary>
        /// Exposes the minute count as a TimeSpan through the interface only; the default of 20
        /// gives 00:20:00, and 0 gives TimeSpan.Zero.
        /// </summary>
        TimeSpan IPreviewWithStudioGenerationSettings.TimeoutInterval {
            get => TimeSpan.FromMinutes(this.TimeoutIntervalInMinutes);
        }

        #endregion

        /// <summary>
        /// Both warning switches start as false.
        /// </summary>
        public PreviewWithStudioGenerationSettings() {
            this.TimeoutIntervalInMinutes = DefaultTimeoutIntervalInMinutes;
        }

    }

}
