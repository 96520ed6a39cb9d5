namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// A versioned object: one row of vcs_objects, tied to a catalogue item (written from
    /// VersionControlDatabaseContext, its only user). The metadata is a VcsJSONSerializer text.
    /// </summary>
    internal class VcsObject
    {
        public long ID { get; set; }

        public long ItemID { get; set; }

        public string JSONMetadata { get; set; }
    }
}
