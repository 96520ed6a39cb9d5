namespace Connecter.Teamwork.HostedWorkspace
{
    /// <summary>
    /// A hosted workspace as the service lists it for a user: its ids and the PostgreSQL server,
    /// account and database that hold it.
    /// </summary>
    internal class WorkspaceInfo
    {
        public long id { get; set; }
        public string guid { get; set; }
        public string workspace_name { get; set; }
        public string server { get; set; }
        public int port { get; set; }
        public string database_user { get; set; }
        public string password { get; set; }
        public bool use_ssl { get; set; }
        public string database_name { get; set; }

        public string GetDatabaseName()
        {
            return database_name;
        }
    }
}
