/*
 * Brings a hosted workspace's Postgres schema up to the newest internal-build version by running
 * an ordered list of versioned updates. Each WorkspaceUpdate subclass reports the Version it
 * reaches and runs its SQL through PostgresDbService in ApplyUpdate. UpdateWorkspaceAsync keeps
 * only the updates newer than the workspace's current version, runs them in ascending order, and
 * after each one records that version under the "InternalBuild.Version" metadata key. If an update
 * throws, the loop stops and the stored version stays at the last update that finished. Updates
 * 0.5 and 0.6 also move existing data: they read serialized JSON, write it into new columns or
 * tables, and only then tighten or drop the old schema.
 */
using Connecter.Components.Feedback;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations.Design;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.HostedWorkspace
{
    static class WorkspaceUpdates_InternalBuild
    {
        /// <summary>
        /// Builds a new array on each call. Array order does not matter because
        /// UpdateWorkspaceAsync sorts by Version, so a new update only needs a subclass with a
        /// higher Version and an entry here.
        /// </summary>
        public static IEnumerable<WorkspaceUpdate> GetWorkspaceUpdates()
        {
            return new WorkspaceUpdate[]
            {
                new UpdateToVer_0_1_AddCollectionsAndDynamicSubsetsTables(),
                new UpdateToVer_0_2_AddCustomPropertiesTables(),
                new UpdateToVer_0_3_AddItemFeedbackTables(),
                new UpdateToVer_0_4_AddUserNameToWorkspaceEventsTable(),
                new UpdateToVer_0_5_AddTypeToItemFeedbackContextsTable(),
                new UpdateToVer_0_6_AddFeedbackConnecterPathsTables(),
                new UpdateToVer_0_7_AddFeedbackVersionControlTables()
            };
        }

        public static async Task UpdateWorkspaceAsync(HostedTeamworkWorkspace workspace, Version currentVersion)
        {
            // The strict comparison skips the update matching the current version. For example,
            // currentVersion 0.4 runs 0.5, 0.6 and 0.7 in that order. A workspace that reports 0.0
            // runs all seven updates.
            foreach (var update in GetWorkspaceUpdates().Where(u => u.Version > currentVersion)
                .OrderBy(u => u.Version))
            {
                // ApplyUpdate is synchronous and runs before the metadata write. If it throws,
                // that version is never recorded, so the next run starts again from the same
                // update.
                update.ApplyUpdate(workspace);

                //We update our version in MetadataTable to point to the latest we applied
                await PostgresDbService.AddOrUpdateWorkspaceMetadataAsync(workspace, 
                    "InternalBuild.Version", update.Version.ToString()).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// One schema step. Version is the schema version the database reaches once ApplyUpdate has
    /// succeeded.
    /// </summary>
    abstract class WorkspaceUpdate
    {
        /// <summary>
        /// Compared with the workspace's stored version to decide whether this step runs, and
        /// written to metadata once the step succeeds.
        /// </summary>
        public abstract Version Version {get;}
        public abstract void ApplyUpdate(HostedTeamworkWorkspace workspace);
    }

    class UpdateToVer_0_1_AddCollectionsAndDynamicSubsetsTables : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 1); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // IF NOT EXISTS lets the script run again on a database that already has some of these
            // tables. The uuid_generate_v4 defaults require that function to be available in the
            // database. items_itemscollections references Items, so that table must already exist.
            // Deleting a group sets its collections' group to NULL. Deleting an item or a
            // collection removes its link rows.
            PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE IF NOT EXISTS DynamicSubsets
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                userId integer nOT NULL,
	                data TEXT NOT NULL
                );

                CREATE TABLE IF NOT EXISTS ItemsCollectionGroups
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                userId integer nOT NULL,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                name TEXT NOT NULL
                );

                CREATE TABLE IF NOT EXISTS ItemsCollections
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                ItemsCollectionGroup_ID integer,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                userId integer nOT NULL,
	                name TEXT NOT NULL,
	                FOREIGN KEY (ItemsCollectionGroup_ID) REFERENCES ItemsCollectionGroups(ID) ON DELETE SET NULL
                );

                CREATE TABLE IF NOT EXISTS items_itemscollections
                (
	                Item_ID integer NOT NULL,
	                ItemsCollection_ID integer NOT NULL,
                    PRIMARY KEY (Item_ID, ItemsCollection_ID),
                    FOREIGN KEY (Item_ID) REFERENCES Items(ID) ON DELETE CASCADE,
	                FOREIGN KEY (ItemsCollection_ID) REFERENCES ItemsCollections(ID) ON DELETE CASCADE
                );");
        }
    }

    class UpdateToVer_0_2_AddCustomPropertiesTables : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 2); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // The statements run in the order written because each table references the one before
            // it. Deleting a definition cascades to its shared values and instances. Deleting a
            // shared value only sets the instance's reference to NULL, so the instance row and its
            // own value survive.
            PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE IF NOT EXISTS custompropertydefinitions
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                type SMALLINT NOT NULL,
	                propertytype SMALLINT NOT NULL,
	                name TEXT NOT NULL
                );

                CREATE TABLE IF NOT EXISTS sharedcustompropertydefinitionvalues
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                custompropertydefinition_id INTEGER NOT NULL,
	                value TEXT,
	                FOREIGN KEY (custompropertydefinition_id) REFERENCES custompropertydefinitions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS customitempropertyinstances
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                item_id INTEGER NOT NULL,
	                custompropertydefinitionvalue_id INTEGER,
	                custompropertydefinition_id INTEGER NOT NULL,
	                value TEXT,
	                FOREIGN KEY (item_id) REFERENCES items(ID) ON DELETE CASCADE,
	                FOREIGN KEY (custompropertydefinition_id) REFERENCES custompropertydefinitions(ID) ON DELETE CASCADE,
	                FOREIGN KEY (custompropertydefinitionvalue_id) REFERENCES sharedcustompropertydefinitionvalues(ID) ON DELETE SET NULL
                );");
        }
    }

    class UpdateToVer_0_3_AddItemFeedbackTables : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 3); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // Creates a cascade chain: deleting a context removes its comments, and deleting a
            // comment removes its replies. "timestamp" is quoted because it is also a type name.
            // Its default stores the current UTC time without a zone. The connecterpaths text
            // columns created here are moved into separate tables and dropped by the 0.6 update.
            PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE IF NOT EXISTS itemfeedbackcontexts
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                item_id INTEGER NOT NULL,
	                context TEXT NOT NULL,
	                FOREIGN KEY (item_id) REFERENCES items(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS itemfeedbackcomments
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                itemfeedbackcontext_id BIGINT NOT NULL,
	                authorguid uuid NOT NULL,
                    authorname text NOT NULL,
	                ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
                    text TEXT NOT NULL,
                    status SMALLINT NOT NULL,
                    markups TEXT,
                    connecterpaths TEXT,
                    FOREIGN KEY(itemfeedbackcontext_id) REFERENCES itemfeedbackcontexts(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS itemfeedbackreplies
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    itemfeedbackcomment_id INTEGER NOT NULL,
                    authorguid uuid NOT NULL,
                    authorname text NOT NULL,
                    ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                text TEXT NOT NULL,
                    connecterpaths TEXT,
	                FOREIGN KEY(itemfeedbackcomment_id) REFERENCES itemfeedbackcomments(ID) ON DELETE CASCADE
                );");
        }
    }

    class UpdateToVer_0_4_AddUserNameToWorkspaceEventsTable : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 4); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // The new column is nullable, so existing events get NULL for UserName.
            PostgresDbService.ExeucteNonQuery(workspace,
                "ALTER TABLE WorkspaceEvents ADD COLUMN UserName TEXT;");
        }
    }

    class UpdateToVer_0_5_AddTypeToItemFeedbackContextsTable : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 5); }
        }

        /// <summary>
        /// Order matters here. The contexts are queried before the column exists, the column is
        /// added as nullable, each row is filled from its own JSON, and only then is NOT NULL
        /// applied. Adding it as NOT NULL straight away would fail on any table that already has
        /// rows.
        /// </summary>
        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            //Read existing contexts and their denormalized types
            var existingContexsInfo = PostgresDbService.ExecuteReader(workspace, "SELECT id, context FROM itemfeedbackcontexts",
                reader =>
                {
                    // The context column holds serialized JSON. Only its Type is used; the row id
                    // is taken from the table instead.
                    var info = JSONSerializer.Instance.DeserializeFromString<ItemContextInfo>(reader["context"] as string);
                    // id is BIGSERIAL, so the reader returns a 64-bit value and the cast needs
                    // long.
                    info.ID = (long)reader["id"];
                    return info;
                });

            // IF NOT EXISTS lets this step run again after an earlier attempt already added the
            // column.
            PostgresDbService.ExeucteNonQuery(workspace, "ALTER TABLE itemfeedbackcontexts ADD COLUMN IF NOT EXISTS Type SMALLINT;");
 
            //Update denormalized Type column using info from context column serialized object
            foreach(var itemContextInfo in existingContexsInfo)
            {
                // Stores the enum's integer value in the SMALLINT column. For example, id 15 with
                // a Type whose value is 2 gives "UPDATE itemfeedbackcontexts SET Type=2 WHERE ID =
                // 15".
                string command = string.Format("UPDATE itemfeedbackcontexts SET Type={0} WHERE ID = {1}", (int)itemContextInfo.Type, itemContextInfo.ID);
                PostgresDbService.ExeucteNonQuery(workspace, command);
            }

            // This only succeeds if every existing row received a type in the loop above.
            PostgresDbService.ExeucteNonQuery(workspace, "ALTER TABLE itemfeedbackcontexts ALTER COLUMN Type SET NOT NULL;");
        }

        /// <summary>
        /// Carries the row id together with the Type read from the context JSON.
        /// </summary>
        class ItemContextInfo
        {
            public long ID { get; set; }
            public FeedbackContextType Type { get; set; }
        }
    }

    class UpdateToVer_0_6_AddFeedbackConnecterPathsTables : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 6); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // The new tables must exist before the migration inserts into them. Each path row is
            // deleted when its comment or reply is deleted.
            PostgresDbService.ExeucteNonQuery(workspace,
                @"
                CREATE TABLE IF NOT EXISTS itemfeedbackcommentconnecterpaths
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                itemfeedbackcomment_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
	                connecterpath TEXT NOT NULL,
	                FOREIGN KEY (itemfeedbackcomment_id) REFERENCES itemfeedbackcomments(ID) ON DELETE CASCADE
                );
                CREATE TABLE IF NOT EXISTS itemfeedbackreplyconnecterpaths
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                itemfeedbackreply_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
	                connecterpath TEXT NOT NULL,
	                FOREIGN KEY (itemfeedbackreply_id) REFERENCES itemfeedbackreplies(ID) ON DELETE CASCADE
                );
                ");
            // Must run before the DROP below, because it reads the connecterpaths columns that the
            // DROP removes.
            MigrateConnecterPaths(workspace);
            PostgresDbService.ExeucteNonQuery(workspace,
              @"ALTER TABLE itemfeedbackcomments DROP COLUMN connecterpaths;
                  ALTER TABLE itemfeedbackreplies DROP COLUMN connecterpaths;");
        }

        private void MigrateConnecterPaths(HostedTeamworkWorkspace workspace)
        {
            // Both tables are queried before any inserts into the new tables begin.
            var commentsConnecterPaths = ReadConnecterPaths(workspace, "itemfeedbackcomments");
            var repliesConnecterPaths = ReadConnecterPaths(workspace, "itemfeedbackreplies");

            MigrateConnecterPaths(workspace, commentsConnecterPaths, "itemfeedbackcommentconnecterpaths", "itemfeedbackcomment_id");
            MigrateConnecterPaths(workspace, repliesConnecterPaths, "itemfeedbackreplyconnecterpaths", "itemfeedbackreply_id");
        }

        /// <summary>
        /// Writes one row per connecter path. Each row holds the owner's id, the "Type" property of
        /// the path object, and the whole object serialized compactly.
        /// </summary>
        private static void MigrateConnecterPaths(HostedTeamworkWorkspace workspace,
            IEnumerable<ConnecterPathsInfo> commentsConnecterPaths, string tableName, string ownerIdColumntName)
        {
            foreach (var commentConnecterPaths in commentsConnecterPaths)
            {
                // ReadConnecterPaths leaves ConnecterPaths null when the column was NULL or empty,
                // so those owners add no rows.
                if (commentConnecterPaths.ConnecterPaths == null)
                    continue;

                // Each element is cast to JObject, so every stored entry must be a JSON object.
                foreach(JObject connecterPath in commentConnecterPaths.ConnecterPaths)
                {
                    // Single quotes are doubled so the JSON stays inside the SQL string literal.
                    // For example, comment 7 with {"Type":1,"P":"a'b"} gives INSERT INTO
                    // itemfeedbackcommentconnecterpaths (itemfeedbackcomment_id, type,
                    // connecterpath) VALUES (7, 1, '{"Type":1,"P":"a''b"}').
                    string command = string.Format(
                        "INSERT INTO {0} ({1}, type, connecterpath) VALUES ({2}, {3}, '{4}')", 
                        tableName, ownerIdColumntName, commentConnecterPaths.OwnerID, connecterPath["Type"], 
                        connecterPath.ToString(Newtonsoft.Json.Formatting.None).Replace("'", "''"));

                    PostgresDbService.ExeucteNonQuery(workspace, command);
                }
            }
        }

        /// <summary>
        /// Returns one ConnecterPathsInfo per row of the given table. tableName is formatted
        /// straight into the query, so it must be a table name with an id and a connecterpaths
        /// column.
        /// </summary>
        private static IEnumerable<ConnecterPathsInfo> ReadConnecterPaths(HostedTeamworkWorkspace workspace, string tableName)
        {
            return PostgresDbService.ExecuteReader(workspace, string.Format("SELECT id, connecterpaths FROM {0}", tableName),
                reader =>
                {
                    // The BIGSERIAL id arrives as a 64-bit value, which is why it is cast to long.
                    var info = new ConnecterPathsInfo() { OwnerID = (long)reader["id"] };
                    var connecterPathsSrz = reader["connecterpaths"] as string;
                    // Only non-empty text is deserialized, into a list of JSON values.
                    if(connecterPathsSrz.IsNotNullOrEmpty())
                    {
                        info.ConnecterPaths = JSONSerializer.Instance.DeserializeFromString<List<Object>>(connecterPathsSrz);
                    }
                    return info;
                });
        }

        /// <summary>
        /// Pairs a comment or reply id with the path objects read from its old connecterpaths
        /// column.
        /// </summary>
        class ConnecterPathsInfo
        {
            public long OwnerID { get; set; }
            public IEnumerable<Object> ConnecterPaths { get; set; }
        }
    }

    class UpdateToVer_0_7_AddFeedbackVersionControlTables : WorkspaceUpdate
    {
        public override Version Version
        {
            get { return new Version(0, 7); }
        }

        public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
        {
            // Builds the version-level counterpart of the item feedback tables. The type column
            // and the separate connecter path tables are created here from the start, so no data
            // migration is needed. Each table is created after the table it references, and
            // deletes cascade from version to context, comment, reply and path rows.
            PostgresDbService.ExeucteNonQuery(workspace,
@"
                CREATE TABLE IF NOT EXISTS itemversionfeedbackcontexts
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                version_id INTEGER NOT NULL,
	                type SMALLINT NOT NULL,
	                context TEXT NOT NULL,
	                FOREIGN KEY (version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );
                CREATE TABLE IF NOT EXISTS itemversionfeedbackcomments
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                itemversionfeedbackcontext_id BIGINT NOT NULL,
	                authorguid uuid NOT NULL,
                    authorname text NOT NULL,
	                ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
                    text TEXT NOT NULL,
                    status SMALLINT NOT NULL,
                    markups TEXT,
                    FOREIGN KEY(itemversionfeedbackcontext_id) REFERENCES itemversionfeedbackcontexts(ID) ON DELETE CASCADE
                );
                CREATE TABLE IF NOT EXISTS itemversionfeedbackcommentconnecterpaths
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    itemversionfeedbackcomment_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
                    connecterpath TEXT NOT NULL,
                    FOREIGN KEY (itemversionfeedbackcomment_id) REFERENCES itemversionfeedbackcomments(ID) ON DELETE CASCADE
                );
                CREATE TABLE IF NOT EXISTS itemversionfeedbackreplies
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    itemversionfeedbackcomment_id INTEGER NOT NULL,
                    authorguid uuid NOT NULL,
                    authorname text NOT NULL,
                    ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                text TEXT NOT NULL,
                    FOREIGN KEY(itemversionfeedbackcomment_id) REFERENCES itemversionfeedbackcomments(ID) ON DELETE CASCADE
                );
                CREATE TABLE IF NOT EXISTS itemversionfeedbackreplyconnecterpaths
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    itemversionfeedbackreply_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
                    connecterpath TEXT NOT NULL,
                    FOREIGN KEY (itemversionfeedbackreply_id) REFERENCES itemversionfeedbackreplies(ID) ON DELETE CASCADE
                );");
        }
    }
}
