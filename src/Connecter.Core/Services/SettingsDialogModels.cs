/*
 * Carries an untyped settings object into and out of a settings dialog. SettingsDialogOptions
 * holds it along with title, icon, captions and size values, SettingsDialogResult returns it with
 * the user's choice, and GetSettings<T> casts it back to a concrete type.
 */
namespace Connecter.Services
{
    public class SettingsDialogResult
    {
        public object Settings { get; private set; }

        public DialogUserChoice UserChoice { get; private set; }

        public SettingsDialogResult(DialogUserChoice userChoice, object settings)
        {
            this.Settings = settings;
            this.UserChoice = userChoice;
        }
    }

    public class SettingsDialogOptions
    {
        public IconID IconID { get; set; }

        public string Title { get; set; }

        public bool HideButtons { get; set; }

        public string OKButtonCaption { get; set; }

        public string CancelButtonCaption { get; set; }

        public double? WindowWidth { get; set; }

        public double? WindowHeight { get; set; }

        public bool ShowHelpPageAndFeedbackFooter { get; set; }

        public object Settings { get; private set; }

        public SettingsDialogOptions(string title, IconID iconID, object settings)
        {
            this.Title = title;
            this.IconID = iconID;
            this.Settings = settings;
        }

        /// <summary>
        /// Leaves Title and IconID unset; use the three-argument constructor when they are needed.
        /// </summary>
        public SettingsDialogOptions(object settings)
        {
            this.Settings = settings;
        }
    }

    public static class SettingsDialogOptionsExtensions
    {
        /// <summary>
        /// A plain cast. A wrong T throws InvalidCastException, and null settings with a value-type
        /// T throws NullReferenceException, while a reference-type T just yields null.
        /// </summary>
        public static T GetSettings<T>(this SettingsDialogOptions options)
        {
            return (T)options.Settings;
        }

        public static T GetSettings<T>(this SettingsDialogResult result)
        {
            return (T)result.Settings;
        }
    }
}
