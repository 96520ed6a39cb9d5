/*
 * Minimum window width and height, kept as shared static values.
 */
namespace Connecter
{
    public static class SettingsConstants
    {
        public static readonly double MinWindowWidth = 1051.0;
        public static readonly double MinWindowHeight = 464.0;
    }
}
