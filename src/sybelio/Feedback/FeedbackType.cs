namespace sybelio.Feedback
{
    /// <summary>
    /// Read from the data file the application writes (its own FeedbackType has the same values in
    /// the same order): Crash is 0, the default of an unset type.
    /// </summary>
    internal enum FeedbackType
    {
        Crash,
        IssueReport
    }
}
