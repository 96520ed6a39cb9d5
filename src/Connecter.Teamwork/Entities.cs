/*
 * Plain data classes: a workspace connection with its ID, owner flag and shared and local paths,
 * and a key/value setting row with its own ID.
 */
namespace Connecter.Teamwork
{
    public class TeamworkWorkspaceConnection
    {
        public long ID { get; set; }
        public bool IsWorkspaceOwner { get; set; }
        public string SharedWorkspaceFullPath { get; set; }
        public string LocalWorkspaceFullPath { get; set; }
    }

    public class TeamworkWorkspaceSetting
    {
        public long ID { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
