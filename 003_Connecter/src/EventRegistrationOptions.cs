namespace Connecter
{
    public enum EventRegistrationOptions
    {
        None,
        OneTime
    }
}
