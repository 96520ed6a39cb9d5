namespace sybelio.Feedback.Services
{
    /// <summary>
    /// None sends the copied logs one by one; ArchiveLogs sends them as one zip.
    /// </summary>
    public enum CollectLogsOptions
    {
        None,
        ArchiveLogs
    }

    /// <summary>
    /// Whether the logs are searched in directories or given as file paths.
    /// </summary>
    public enum CollectLogsMode
    {
        FromDirectories,
        FromFilePaths
    }
}
