/*
 * Reads and writes the rating feature's two persisted values, the date rating tracking began and a
 * do-not-show flag, through a settings provider under the "Rating" component, each keyed by a
 * small numeric id. RatingStartupAction calls Initialize to bind the provider to that component
 * before using either property. Dates are written and parsed with the invariant culture so they
 * round-trip regardless of the user's locale.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;

namespace Connecter.ViewModels.Rating
{
    /// <summary>
    /// NonShared means each importer receives its own instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(RatingSettings))]
    internal class RatingSettings
    {
        private static class RatingSettingKeys
        {
            public const ushort RatingInitializationDate = 1;
            public const ushort DontShowRatingWindow = 2;
        }

        private const string ComponentName = "Rating";

        private readonly IComponentSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public RatingSettings(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public void Initialize()
        {
            mSettingsProvider.Initialize(ComponentName);
        }

        public DateTime? RatingInitializationDate
        {
            get
            {
                // A missing key yields null, which RatingStartupAction treats as a first run.
                if (!mSettingsProvider.Exists(RatingSettingKeys.RatingInitializationDate)) return null;
                var date = mSettingsProvider.TryGetStringValue(RatingSettingKeys.RatingInitializationDate);
                DateTime dateTimeValue;
                // Parsing fails on an empty or malformed string, and the result is then null;
                // because the setter stores an empty string for null, clearing the date reads back
                // as null.
                if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeValue))
                {
                    return null;
                }
                return dateTimeValue;
            }
            set
            {
                // ToString with the invariant culture uses the general format, so milliseconds and
                // DateTimeKind are not kept.
                mSettingsProvider.SetStringValue(RatingSettingKeys.RatingInitializationDate, value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            }
        }

        public bool DontShowRatingWindow
        {
            get
            {
                return mSettingsProvider.TryGetBoolValue(RatingSettingKeys.DontShowRatingWindow);
            }
            set
            {
                mSettingsProvider.SetBoolValue(RatingSettingKeys.DontShowRatingWindow, value);
            }
        }
    }
}
