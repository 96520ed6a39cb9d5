/*
 * Holds the integer key, 2, that identifies feedback settings.
 */
namespace Connecter.Components.Feedback
{
    public static class FeedbackSettingsKeys
    {
        public const int FeedbackSettingsKey = 2;
    }
}
