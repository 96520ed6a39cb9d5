namespace Connecter.ViewModels
{
    /// <summary>
    /// Whether stacking by name also drops the known map suffixes of file names (the items
    /// drop-down's toggle). A session flag: it is not part of StackingSettings and is not saved.
    /// </summary>
    internal static class SuffixesStackingSettings
    {
        public static bool UseSuffixes { get; set; }
    }
}
