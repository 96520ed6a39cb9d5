/*
 * Wraps a component settings provider to expose a fixed current version of 2 alongside a stored
 * version that is read and written through that provider.
 */
using System;

namespace Connecter.Model.FreeImageThumbnailReader
{
    class FreeImageThumbnailReaderSettings
    {
        #region Private Classes

        private static class FreeImageThumbnailReaderSettingsKeys
        {
            /// <summary>
            /// This is the settings key number, not a version value.
            /// </summary>
            public const UInt16 StoredVersion = 1;
        }

        #endregion

        #region Data Members

        private const int Version = 2;

        private readonly IComponentSettingsProvider mSettingsProvider;

        public int CurrentVersion
        {
            get { return Version; }
        }

        public int StoredVersion
        {
            get
            {
                // Passes 0 as the fallback value, which differs from CurrentVersion 2.
                return mSettingsProvider.TryGetIntValue(FreeImageThumbnailReaderSettingsKeys.StoredVersion, 0);
            }
            set
            {
                mSettingsProvider.SetIntValue(FreeImageThumbnailReaderSettingsKeys.StoredVersion, value);
            }
        }

        #endregion

        public FreeImageThumbnailReaderSettings(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public void Initialize()
        {
            mSettingsProvider.Initialize("FreeImageThumbnailReader");
        }
    }
}
