namespace Connecter.ViewModels
{
    using System;
    using System.Globalization;

    /// <summary>
    /// DateTime extensions.
    /// </summary>
    public static class DateTimeExtensions
    {
        #region Public Static Methods

        /// <summary>
        /// Formats the DateTime instance to a text in format suitable for displaying it in the UI.
        /// </summary>
        /// <param name="dateTime">The DateTime to format.</param>
        /// <returns>Returns a formatted DateTime with date only, ready to be displayed in the UI.</returns>
        public static string ToConnecterDate(this DateTime dateTime)
        {
            // Invariant culture keeps English month abbreviations regardless of the user's locale;
            // ToUpper gives e.g. 05 MAR 2024 for 5 March 2024.
            return dateTime.ToString("dd MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
        }

        /// <summary>
        /// Formats the DateTime instance to a text in format suitable for displaying it in the UI.
        /// </summary>
        /// <param name="dateTime">The DateTime to format.</param>
        /// <returns>Returns a formatted DateTime with date and time, ready to be displayed in the UI.</returns>
        public static string ToConnecterDateAndTime(this DateTime dateTime)
        {
            // Uses the 24-hour clock, e.g. 14:07 on 5 March 2024 gives 05 MAR 2024 14:07.
            return dateTime.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture).ToUpper();
        }

        #endregion Public Static Methods
    }
}
