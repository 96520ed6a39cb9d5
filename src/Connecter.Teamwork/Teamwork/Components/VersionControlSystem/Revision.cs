namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// One numbered revision of a VcsObject: one row of vcs_revisions (written from
    /// VersionControlDatabaseContext, FileContentStatus and RevisionsHelper). The body is a
    /// VcsJSONSerializer text describing the change.
    /// </summary>
    internal class Revision
    {
        public long ID { get; set; }

        public long ObjectID { get; set; }

        public int RevisionNumber { get; set; }

        public string JSONBody { get; set; }

        /// <summary>
        /// Stored in the revision's own row (publishername, publisheremail).
        /// </summary>
        public RevisionPublisher Publisher { get; set; }
    }
}
