/*
 * Formats a timestamp for display as uppercase "dd MMM yyyy HH:mm" followed by " h".
 */
namespace Connecter.ViewModels
{
    using System;

    public static class DateTimeFormatter
    {
        #region Public Static Methods

        /// <param name="dateTime">The <see cref="DateTime"/> to format.</param>
        /// <returns>The formatted string.</returns>
        public static string Format(DateTime dateTime)
        {
            // DateTime.MinValue stands for no value and yields an empty string instead of a
            // formatted year-one timestamp.
            if (dateTime != DateTime.MinValue)
            {
                return dateTime.ToConnecterDateAndTime() + " h";
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion Public Static Methods
    }
}
