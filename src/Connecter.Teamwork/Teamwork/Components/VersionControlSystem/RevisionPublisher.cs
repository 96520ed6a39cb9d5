namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Who published a revision; kept in the revision's row as a complex type (written from
    /// VersionControlDatabaseContext).
    /// </summary>
    internal class RevisionPublisher
    {
        public string Name { get; set; }

        public string Email { get; set; }
    }
}
