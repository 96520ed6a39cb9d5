namespace Connecter.Model.Items
{
    /// <summary>
    /// A version-control result that carries no data of its own (written from its callers: the
    /// shared Successful/Cancelled/Failed results and the results built on it).
    /// </summary>
    internal class VersionControlActionResult : IVersionControlActionResult
    {
        public static readonly VersionControlActionResult Successful = new VersionControlActionResult { IsSuccessful = true };
        public static readonly VersionControlActionResult Cancelled = new VersionControlActionResult { IsCancelled = true };
        public static readonly VersionControlActionResult Failed = new VersionControlActionResult();

        public bool IsSuccessful { get; protected set; }

        public bool IsCancelled { get; protected set; }

        public bool HasFailed { get { return !IsSuccessful && !IsCancelled; } }
    }
}
