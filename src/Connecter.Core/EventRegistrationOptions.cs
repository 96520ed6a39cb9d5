namespace Connecter
{
    public enum EventRegistrationOptions
    {
        None,
        OneTime,
        // The handler also gets, on registering, the last event of its type published before it.
        ReplayLastEvent = 2,
        // The handler runs on the application's UI thread; published elsewhere, it is queued there.
        ExecuteOnUIThread = 4
    }
}
