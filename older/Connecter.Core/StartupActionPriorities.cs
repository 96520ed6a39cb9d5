/*
 * Ordering values for startup actions, spaced by 50: WhatsNew 50, AskForAnalytics 100, Rating 150.
 */
namespace Connecter
{
	public static class StartupActionPriorities
    {
        public const double WhatsNew = 50.0;

        public const double AskForAnalytics = 100.0;

        public const double Rating = 150.0;
    }
}
