namespace Connecter.Integration
{
    /// <summary>
    /// Channel names equal the member names, so renaming a member changes the value sent.
    /// </summary>
    public static class EndpointChannelTypes
    {
        public const string TCP = nameof(TCP);
        public const string FileSystem = nameof(FileSystem);
    }
}
