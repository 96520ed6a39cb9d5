namespace sybelio.Feedback.Services
{
    /// <summary>
    /// Where a report goes: the support web service or a local file.
    /// </summary>
    internal interface IFeedbackAPI
    {
        Response Send(Feedback feedback);
    }
}
