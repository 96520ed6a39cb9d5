/*
 * Brings the PostgreSQL schema of a hosted workspace up to the current design by running an
 * ordered chain of one-way upgrade steps. Each step is a WorkspaceUpdate subclass that pairs a
 * fixed Version with the SQL it sends through PostgresDbService.ExeucteNonQuery.
 * UpdateWorkspaceAsync takes the workspace's recorded version, picks every step above it, runs
 * them in ascending version order, and writes the step's version into the workspace metadata under
 * "Version" after each one. The steps depend on each other's results: later ones alter, or add
 * foreign keys to, tables created by earlier ones, so they must run in sequence on the same
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.HostedWorkspace
{
  /// <summary>
  /// Registry and runner for the upgrade chain; it holds no state of its own, and the workspace
  /// database is the only thing the steps share.
  /// </summary>
  internal static class WorkspaceUpdates
  {
    /// <summary>
    /// Builds a fresh array of step instances on each call, so callers can filter and sort it
    /// without affecting later calls. The array is written in ascending order, but
    /// UpdateWorkspaceAsync sorts by Version itself, so the order written here does not decide the
    /// order of execution.
    /// </summary>
    public static IEnumerable<WorkspaceUpdate> GetWorkspaceUpdates()
    {
      // A step is applied only to workspaces whose recorded version is below its Version. A newly
      // added step therefore needs a version above 1.14, or workspaces already at 1.14 will never
      // run it.
      return new WorkspaceUpdate[]
      {
        // When the Workspace is converted into a Teaworkworkspace it will
        // only create the tables the have to exist for the current version
        // of the connecter, but as the workspace update to more recent
        // versions it will need to update it's tables so they are compatible
        // with newer versions of the triggers.
        //
        // YOU MUST NOT MODIFY OR REMOVE ANY OF THE FOLLOWING:
        // IT IS CRITIALLY IMPORTANT THAT THESE REMAIN UNCHANGED AND THAT WE
        // CAN ALWAYS CONVERT UP FROM ANY PREVIOUS WORKSPACE FORMAT/DESIGN TO
        // THE CURRENT VERSION.
        // BECAUSE OF THIS, YOU ALSO MUST NOT REPLACE THESE 
        // WorkspaceUpdate CLASSES WITH NEW TEAMWORK WORKSPACE DESIGNS FOR
        // MORE RECENT VERSIONS OF CONNECTER EITHER, OTHERWISE TEAMWORK
        // PROJEST CREATED ON AN OLDER COPIES WILL NO LONGER BE CAPABLE OF
        // BEING CONVERTED TO WORK WITH THE CURRENT VERSION OF THE CONNECTER.
        new UpdateToVer_1_1_AddActiveConnectionsTable(),
        new UpdateToVer_1_2_FixDeleleteBlobPreviewsTrigger(),
        new UpdateToVer_1_3_StoreFullSizePreviewImagesInTable(),
        new UpdateToVer_1_4_AddUsernameToActiveConnectionsTable(),
        new UpdateToVer_1_5_AddConnectionTimeAndAppVersionToActiveConnectionsTable(),
        new UpdateToVer_1_6_AddSharedSectionedSettingsTable(),
        new UpdateToVer_1_7_AddRatingToItemsTable(),
        new UpdateToVer_1_8_AddGuidToItems(),
        new UpdateToVer_1_9_AddGuidToPreviews(),
        new UpdateToVer_1_10_AddMissingSharedSectionedSettingsTable(),
        new UpdateToVer_1_11_AddLocksTable(),
        new UpdateToVer_1_12_AddTransactionGuidColumnToWorkspaceEventsTable(),
        new UpdateToVer_1_13_AddVersionControlTables(),
        new UpdateToVer_1_14_AddTables_CustomProperties_Feedback_Collections_Dynamicsubsets_UserNameToWorkspaceEventsTables(),
      };
    }

    /// <summary>
    /// Runs every pending step in order and awaits each metadata write before the next step starts.
    /// No step runs when currentVersion is already 1.14 or higher. If a step or a write throws, the
    /// loop stops there and the recorded version stays at the last step that completed.
    /// </summary>
    public static async Task UpdateWorkspaceAsync(HostedTeamworkWorkspace workspace, Version currentVersion)
    {
      // System.Version compares its components as numbers, so 1.10 sorts after 1.9, unlike a plain
      // string comparison of "1.10" and "1.9". For example, with currentVersion 1.8 this selects
      // 1.9, 1.10, 1.11, 1.12, 1.13 and 1.14, six steps, in that order.
      var updates = GetWorkspaceUpdates().Where(u => u.Version > currentVersion).OrderBy(u => u.Version);

      foreach (var u in updates)
      {
        // ApplyUpdate is synchronous, so the step's SQL finishes on this thread before its version
        // is recorded.
        u.ApplyUpdate(workspace);
        // The version is recorded after every step rather than once at the end. A run that fails
        // partway therefore resumes after the last finished step. This matters because several
        // steps use plain ADD COLUMN, which PostgreSQL rejects if the column already exists. For
        // the 1.8 example the stored value moves through "1.9", "1.10" and so on up to "1.14", the
        // text form of Version(1, 14).
        await PostgresDbService.AddOrUpdateWorkspaceMetadataAsync(workspace, "Version", u.Version.ToString()).ConfigureAwait(false);
      }
    }
  }

  /// <summary>
  /// Step 1.1 creates the ActiveConnections table.
  /// </summary>
  internal sealed class UpdateToVer_1_1_AddActiveConnectionsTable : WorkspaceUpdate
  {
    /// <summary>
    /// Each step's Version is what both the filter and the sort in UpdateWorkspaceAsync use. Each
    /// access builds a new Version object, which is harmless because Version compares by value.
    /// </summary>
    public override Version Version => new Version(1, 1);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // IF NOT EXISTS turns this into a no-op on a database that already has the table. The UNIQUE
      // pair lets each UserID hold at most one row per ApplicationGUID.
      PostgresDbService.ExeucteNonQuery(workspace,
                      @"CREATE TABLE IF NOT EXISTS ActiveConnections
                        (
                         ID SERIAL NOT NULL,
                         UserID integer NOT NULL,
                         ApplicationGUID TEXT NOT NULL,
                         Expires TIMESTAMP without time zone NOT NULL,
                         UNIQUE(UserID, ApplicationGUID)
                        )");
    }
  }

  /// <summary>
  /// Step 1.2 installs a PostgreSQL rule on previews that releases large objects when preview rows
  /// are deleted.
  /// </summary>
  internal sealed class UpdateToVer_1_2_FixDeleleteBlobPreviewsTrigger : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 2);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // CREATE OR REPLACE lets the step overwrite an existing rule of the same name instead of
      // failing. The rule fires only for deleted rows whose localfilenameenc is non-empty. It
      // counts previews rows that share the same localfilenameenc and calls lo_unlink only when
      // that count is at most one and pg_largeobject holds an entry with that id. The text value
      // is cast to int4 for both the lookup and the unlink.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE OR REPLACE RULE delete_blob_previews AS ON DELETE TO previews
                        WHERE OLD.localfilenameenc IS NOT NULL AND OLD.localfilenameenc <> ''
                        DO ALSO
                        SELECT
                          CASE WHEN (count(previews.localfilenameenc) <= 1) AND
                            EXISTS(SELECT 1
                            FROM pg_catalog.pg_largeobject
                            WHERE loid = OLD.localfilenameenc::int4)
                               THEN lo_unlink(OLD.localfilenameenc::int4)
                          END
                        FROM previews
                        WHERE previews.localfilenameenc = OLD.localfilenameenc
                        GROUP BY OLD.localfilenameenc;");
    }
  }

  /// <summary>
  /// Step 1.3 adds a table that holds full-size preview image bytes keyed to a preview row.
  /// </summary>
  internal sealed class UpdateToVer_1_3_StoreFullSizePreviewImagesInTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 3);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Both statements go in one command string. The ON DELETE CASCADE foreign key means that
      // deleting a Previews row also deletes its FullSizePreviewImages rows, so this table needs
      // Previews to exist already.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"DROP TRIGGER IF EXISTS delete_blob_previews ON Previews;
                  CREATE TABLE IF NOT EXISTS FullSizePreviewImages
                  (
                    ID SERIAL NOT NULL,
                    Preview_ID integer NOT NULL,
                    ImageHash text NOT NULL,
                    ImageData BYTEA NOT NULL,
                    FOREIGN KEY (Preview_ID) REFERENCES Previews(ID) ON DELETE CASCADE
                  );");
    }
  }

  /// <summary>
  /// Step 1.4 adds a nullable UserName column to the ActiveConnections table created in step 1.1.
  /// </summary>
  internal sealed class UpdateToVer_1_4_AddUsernameToActiveConnectionsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 4);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Existing rows get NULL for UserName. There is no IF NOT EXISTS here, so running this a
      // second time depends on the recorded version keeping it from being picked again.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"ALTER TABLE ActiveConnections ADD COLUMN UserName TEXT;");
    }
  }

  /// <summary>
  /// Step 1.5 adds two nullable columns to ActiveConnections.
  /// </summary>
  internal sealed class UpdateToVer_1_5_AddConnectionTimeAndAppVersionToActiveConnectionsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 5);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // The two ALTER statements are joined into one command string. The semicolon that ends the
      // first literal is what separates them once they are concatenated. Existing rows get NULL in
      // both new columns.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"ALTER TABLE ActiveConnections ADD COLUMN ApplicationVersion TEXT;" +
                @"ALTER TABLE ActiveConnections ADD COLUMN ConnectionTime TIMESTAMP without time zone;");
    }
  }

  /// <summary>
  /// Step 1.6 creates SharedSectionedSettings, which has a text section id, a SMALLINT setting key
  /// and a nullable text value.
  /// </summary>
  internal sealed class UpdateToVer_1_6_AddSharedSectionedSettingsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 6);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // BIGSERIAL gives ID a 64-bit sequence. IF NOT EXISTS makes the statement a no-op if the
      // table is already there.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE IF NOT EXISTS SharedSectionedSettings
                (
                  ID BIGSERIAL NOT NULL,
                  SectionID TEXT NOT NULL,
                  SettingKey SMALLINT NOT NULL,
                  Value text
                );");
    }
  }

  /// <summary>
  /// Step 1.7 adds a required integer Rating column to Items.
  /// </summary>
  internal sealed class UpdateToVer_1_7_AddRatingToItemsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 7);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // The order of the two statements matters. Adding the column with DEFAULT 0 fills every
      // existing row with 0, which lets the following SET NOT NULL succeed on a table that already
      // holds data.
      PostgresDbService.ExeucteNonQuery(workspace,
                  @"ALTER TABLE Items ADD COLUMN Rating INTEGER DEFAULT 0;
                  ALTER TABLE Items ALTER COLUMN Rating SET NOT NULL;");
    }
  }

  /// <summary>
  /// Step 1.8 gives every Items row a required, unique UUID.
  /// </summary>
  internal sealed class UpdateToVer_1_8_AddGuidToItems : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 8);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // The column is added with a uuid_generate_v4() default, so each existing row gets its own
      // generated value. Only then can SET NOT NULL and the unique constraint be applied without
      // conflicts. The function has to be available in the database, typically from the uuid-ossp
      // extension.
      PostgresDbService.ExeucteNonQuery(workspace,
                  @"ALTER TABLE Items ADD COLUMN Guid UUID DEFAULT uuid_generate_v4();
                  ALTER TABLE Items ALTER COLUMN Guid SET NOT NULL;
                  ALTER TABLE Items ADD CONSTRAINT items_guid_unique UNIQUE (Guid);");
    }
  }

  /// <summary>
  /// Step 1.9 applies the same required, unique UUID pattern as step 1.8, this time to Previews.
  /// </summary>
  internal sealed class UpdateToVer_1_9_AddGuidToPreviews : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 9);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Each statement depends on the one before it: the default fills existing rows, NOT NULL
      // then holds, and previews_guid_unique can be created.
      PostgresDbService.ExeucteNonQuery(workspace,
                  @"ALTER TABLE Previews ADD COLUMN Guid UUID DEFAULT uuid_generate_v4();
                  ALTER TABLE Previews ALTER COLUMN Guid SET NOT NULL;
                  ALTER TABLE Previews ADD CONSTRAINT previews_guid_unique UNIQUE (Guid);");
    }
  }

  /// <summary>
  /// Step 1.10 repeats the SharedSectionedSettings definition from step 1.6.
  /// </summary>
  internal sealed class UpdateToVer_1_10_AddMissingSharedSectionedSettingsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 10);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Thanks to IF NOT EXISTS, this does nothing where step 1.6 already created the table and
      // creates it where the table is absent. The columns match step 1.6, so either path ends with
      // the same table.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE IF NOT EXISTS SharedSectionedSettings
                (
                  ID BIGSERIAL NOT NULL,
                  SectionID TEXT NOT NULL,
                  SettingKey SMALLINT NOT NULL,
                  Value text
                );");
    }
  }

  /// <summary>
  /// Step 1.11 creates the Locks table, which holds a lock id, a type, a locker id and an expiry
  /// time.
  /// </summary>
  internal sealed class UpdateToVer_1_11_AddLocksTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 11);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Unlike most creates in this file, this one has no IF NOT EXISTS. It therefore relies on
      // Locks not existing yet when version 1.11 is first applied.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"CREATE TABLE Locks
                (
                  LockID TEXT NOT NULL,
	              Type TEXT NOT NULL,
	              LockerID TEXT NOT NULL,
	              Expires TIMESTAMP without time zone NOT NULL
                );");

    }
  }

  /// <summary>
  /// Step 1.12 adds a nullable TransactionGuid UUID column to WorkspaceEvents; rows that already
  /// exist get NULL.
  /// </summary>
  internal sealed class UpdateToVer_1_12_AddTransactionGuidColumnToWorkspaceEventsTable : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 12);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // This is a plain ADD COLUMN, so, like the other plain adds, it relies on the recorded
      // version to keep it from running twice.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"ALTER TABLE WorkspaceEvents ADD COLUMN TransactionGuid UUID;");
    }
  }


  /// <summary>
  /// Step 1.13 creates the version-control schema: item versions, and their previews, comments,
  /// statuses, events, variants and variant previews.
  /// </summary>
  internal sealed class UpdateToVer_1_13_AddVersionControlTables : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 13);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // All seven tables are created in one script, and their order matters. ItemVersions must
      // exist before the five tables that reference it, and ItemVersionVariants before
      // ItemVersionVariantPreviews. Deleting a version cascades to all of its child rows, and
      // deleting a variant cascades to its previews. Each item can have a given versionnumber only
      // once. The doubled quotes in the verbatim string become plain quotes, which lets the
      // keyword-named columns timestamp and text be used. Timestamp defaults are UTC.
      PostgresDbService.ExeucteNonQuery(workspace,
      @"CREATE TABLE IF NOT EXISTS ItemVersions
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
	                item_id bigint NOT NULL,
                    itemguid uuid NOT NULL,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    versionnumber bigint NOT NULL,
                    description text NOT NULL,
	                publisherguid uuid NOT NULL,
                    publishername text NOT NULL,
	                hash TEXT NOT NULL,
	                filename TEXT NOT NULL,
	                filesize bigint NOT NULL,
                    ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
                    CONSTRAINT itemversions_itemid_versionnumber_key UNIQUE(item_id, versionnumber)
                );

                CREATE TABLE IF NOT EXISTS ItemVersionPreviews
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    version_id bigint NOT NULL,
                    hash TEXT NOT NULL,
                    filename TEXT NOT NULL,
                    previewformat TEXT NOT NULL,
                    thumbnailhash TEXT,
                    thumbnailformat TEXT,
                    FOREIGN KEY (version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS ItemVersionComments
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    version_id bigint NOT NULL,
                    publisherguid uuid NOT NULL,
                    publishername text NOT NULL,
                    ""text"" text NOT NULL,
	                ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                FOREIGN KEY(version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS ItemVersionStatuses
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    version_id bigint NOT NULL,
                    publisherguid uuid NOT NULL,
                    publishername text NOT NULL,
                    workflowname text NOT NULL,
                    name text NOT NULL,
                    color text NOT NULL,
                    ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                FOREIGN KEY(version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS ItemVersionEvents
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    version_id bigint NOT NULL,
                    publisherguid uuid NOT NULL,
                    publishername text NOT NULL,
                    eventtype text NOT NULL,
                    event jsonb NOT NULL,
	                ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                FOREIGN KEY(version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS ItemVersionVariants
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    version_id bigint NOT NULL,
                    description text NOT NULL,
                    publisherguid uuid NOT NULL,
                    publishername text NOT NULL,
                    hash TEXT NOT NULL,
                    filename TEXT NOT NULL,
                    filesize bigint NOT NULL,
	                ""timestamp"" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
	                FOREIGN KEY(version_id) REFERENCES itemversions(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS ItemVersionVariantPreviews
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
                    variant_id bigint NOT NULL,
                    hash TEXT NOT NULL,
                    filename TEXT NOT NULL,
                    previewformat TEXT NOT NULL,
                    thumbnailhash TEXT,
                    thumbnailformat TEXT,
                    FOREIGN KEY (variant_id) REFERENCES itemversionvariants(ID) ON DELETE CASCADE
                );");
    }
  }

  /// <summary>
  /// Step 1.14 adds dynamic subsets, item collections and groups, custom properties, and feedback
  /// tables for items and item versions, then adds a username column to workspaceevents.
  /// </summary>
  internal sealed class UpdateToVer_1_14_AddTables_CustomProperties_Feedback_Collections_Dynamicsubsets_UserNameToWorkspaceEventsTables : WorkspaceUpdate
  {
    public override Version Version => new Version(1, 14);

    public override void ApplyUpdate(HostedTeamworkWorkspace workspace)
    {
      // Referenced tables are created before the tables that point at them.
      // itemversionfeedbackcontexts references itemversions from step 1.13, so this step relies on
      // 1.13 running first. Deleting a collection group sets ItemsCollectionGroup_ID to NULL, so
      // its collections survive without a group. The join table's composite key blocks duplicate
      // item–collection pairs, and deleting either side removes the link. Deleting a shared
      // property value nulls custompropertydefinitionvalue_id. Feedback rows cascade from context
      // to comment to reply to path.
      PostgresDbService.ExeucteNonQuery(workspace,
      @"CREATE TABLE IF NOT EXISTS dynamicsubsets
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                userId integer nOT NULL,
	                data TEXT NOT NULL
                );

                CREATE TABLE IF NOT EXISTS itemscollectiongroups
                (
	                id SERIAL NOT NULL PRIMARY KEY,
	                userId integer nOT NULL,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                name TEXT NOT NULL
                );

                CREATE TABLE IF NOT EXISTS itemscollections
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
                );

                CREATE TABLE IF NOT EXISTS custompropertydefinitions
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
                );

                CREATE TABLE IF NOT EXISTS itemfeedbackcontexts
                (
	                id BIGSERIAL NOT NULL PRIMARY KEY,
	                guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
	                item_id INTEGER NOT NULL,
	                type SMALLINT NOT NULL,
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
                    FOREIGN KEY(itemfeedbackcontext_id) REFERENCES itemfeedbackcontexts(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS itemfeedbackcommentconnecterpaths
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    itemfeedbackcomment_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
                    connecterpath TEXT NOT NULL,
                    FOREIGN KEY (itemfeedbackcomment_id) REFERENCES itemfeedbackcomments(ID) ON DELETE CASCADE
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
                    FOREIGN KEY(itemfeedbackcomment_id) REFERENCES itemfeedbackcomments(ID) ON DELETE CASCADE
                );

                CREATE TABLE IF NOT EXISTS itemfeedbackreplyconnecterpaths
                (
                    id BIGSERIAL NOT NULL PRIMARY KEY,
                    itemfeedbackreply_id INTEGER NOT NULL,
                    type SMALLINT NOT NULL,
                    connecterpath TEXT NOT NULL,
                    FOREIGN KEY (itemfeedbackreply_id) REFERENCES itemfeedbackreplies(ID) ON DELETE CASCADE
                );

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

      // ADD COLUMN IF NOT EXISTS makes this statement a no-op where username is already present.
      // It is sent as its own command after the table script and only runs once that script has
      // returned.
      PostgresDbService.ExeucteNonQuery(workspace,
                @"ALTER TABLE workspaceevents ADD COLUMN IF NOT EXISTS username TEXT;");
    }
  }
}
