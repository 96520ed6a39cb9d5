namespace Connecter.Components.ModelsVisualizer
{ 
    /// <summary>
    /// Marks a process activity entry as Info or Error; Info is the default.
    /// </summary>
    internal enum ProcessActivityEntryType
    {
        Info,
        Error
    }
}
