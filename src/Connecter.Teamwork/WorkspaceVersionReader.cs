/*
 * Reads a workspace's schema version from its metadata table under a given key and parses it as
 * major.minor. A missing database is reported as WorkspaceNotFoundException, and a missing or
 * unparseable value is treated as 0.0.
 */
using System;
using System.Linq;
using Npgsql;

namespace Connecter.Teamwork
{
    static class WorkspaceVersionReader
    {
        /// <summary>
        /// Only PostgreSQL error 3D000 is translated into WorkspaceNotFoundException; every other
        /// Postgres error is rethrown unchanged.
        /// </summary>
        public static Version GetWorkspaceVersion(HostedTeamworkWorkspace workspace, string key)
        {
            Version version = null;
            try
            {
                version = GetWorkspaceVersionFromMetadataTable(workspace, key);
            }
            catch (PostgresException ex)
            {
                if (ex.SqlState == "3D000") //The database does not exist error
                {
                    throw new WorkspaceNotFoundException(
                        string.Format("Cannot access workspace {0}", workspace.Location));
                }
                else
                    throw;
            }
            return version;
        }

        public static Version GetWorkspaceVersionFromMetadataTable(HostedTeamworkWorkspace workspace, string key)
        {
            using (var dbContext = new Teamwork.HostedWorkspace.WorkspaceMetadataDatabaseContext(workspace))
            {
                var versionMetadata = dbContext.WorkspaceMetadata.FirstOrDefault(m => m.Key == key);
                if(versionMetadata != null && !string.IsNullOrEmpty(versionMetadata.Value))
                {
                    // Only the first two parts are read. "0.7.3" gives 0.7 and "1" gives 1.0.
                    // "x.3" falls through to 0.0. "2.y" gives 2.0, because a failed TryParse
                    // leaves minor at 0.
                    var versionParts = versionMetadata.Value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (versionParts.Length > 0)
                    {
                        int major = 0;
                        if (int.TryParse(versionParts[0], out major))
                        {
                            int minor = 0;
                            if(versionParts.Length > 1)
                                int.TryParse(versionParts[1], out minor);

                            return new Version(major, minor);
                        }
                    }
                }
                // Also reached when the key is missing, the value is empty, or the major part is
                // not a number.
                return new Version(0, 0); //Will return version 0.0 for old workspaces.
            }
        }
    }
}
