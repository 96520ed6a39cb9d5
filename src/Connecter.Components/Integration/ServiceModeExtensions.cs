namespace Connecter.Components.Integration
{
    /// <summary>
    /// Core's service calls (IMatFilesManager, IRevitFamiliesManager) take Connecter.ServiceMode;
    /// the message senders take theirs. Normal is the mode in which the 3ds Max sender announced
    /// an unavailable host program by a popup, which the senders now do for Automatic; any other
    /// mode asks for no notice.
    /// </summary>
    internal static class ServiceModeExtensions
    {
        public static ServiceMode ToSenderServiceMode(this Connecter.ServiceMode serviceMode)
        {
            return serviceMode == Connecter.ServiceMode.Normal ? ServiceMode.Automatic : ServiceMode.DontCare;
        }
    }
}
