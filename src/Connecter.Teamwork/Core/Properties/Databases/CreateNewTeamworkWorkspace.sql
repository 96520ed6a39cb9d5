-- Source of the CreateNewTeamworkWorkspaceSqlTemplate resource: the schema of a new hosted
-- (PostgreSQL) workspace database, at the last version WorkspaceUpdates lists (1.14), since
-- HostedTeamworkWorkspaceInitializer stamps a new workspace with that version. Tables the updates
-- create are taken as the updates write them (with the columns later updates add); the others are
-- written from the Entity Framework mappings of the contexts that read this database
-- (HostedWorkspaceMainDatabaseContext, WorkspaceMetadataDatabaseContext, SettingsContext,
-- SharedSettingsContext, CustomIconsDatabaseContext, VersionControlDatabaseContext), names
-- lower-cased as their ToLowerCaseConvention does. HostedWorkspaceEventsMonitor listens on
-- workspace_event_insrted_event, which the trigger on workspaceevents notifies.
-- The text goes through string.Format (the database name is argument 0): it holds no braces.
CREATE EXTENSION IF NOT EXISTS "uuid-ossp";
CREATE TABLE workspacemetadata
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    key TEXT NOT NULL UNIQUE,
    value TEXT
);
CREATE TABLE activeconnections
(
    id SERIAL NOT NULL,
    userid integer NOT NULL,
    applicationguid TEXT NOT NULL,
    expires TIMESTAMP without time zone NOT NULL,
    username TEXT,
    applicationversion TEXT,
    connectiontime TIMESTAMP without time zone,
    UNIQUE(userid, applicationguid)
);
CREATE TABLE usersettings
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    userid bigint NOT NULL,
    settingkey integer NOT NULL,
    value TEXT
);
CREATE TABLE sharedsectionedsettings
(
    id BIGSERIAL NOT NULL,
    sectionid TEXT NOT NULL,
    settingkey SMALLINT NOT NULL,
    value text
);
CREATE TABLE locks
(
    lockid TEXT NOT NULL,
    type TEXT NOT NULL,
    lockerid TEXT NOT NULL,
    expires TIMESTAMP without time zone NOT NULL
);
CREATE TABLE repositories
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    fullpath TEXT,
    fullpathenc TEXT NOT NULL,
    isnetworkpath boolean NOT NULL DEFAULT false
);
CREATE TABLE tags
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    guid TEXT,
    name TEXT NOT NULL,
    parent_id bigint,
    FOREIGN KEY (parent_id) REFERENCES tags(id)
);
CREATE TABLE items
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
    fullpath TEXT,
    fullpathenc TEXT NOT NULL,
    description TEXT,
    rating INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE previews
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    guid uuid NOT NULL DEFAULT uuid_generate_v4() UNIQUE,
    localfilenameenc TEXT,
    originalfilename TEXT,
    originalfullpathenc TEXT,
    index integer NOT NULL,
    width integer NOT NULL,
    height integer NOT NULL,
    item_id bigint NOT NULL,
    FOREIGN KEY (item_id) REFERENCES items(id) ON DELETE CASCADE
);
CREATE TABLE items_tags
(
    tag_id bigint NOT NULL,
    item_id bigint NOT NULL,
    PRIMARY KEY (tag_id, item_id),
    FOREIGN KEY (tag_id) REFERENCES tags(id) ON DELETE CASCADE,
    FOREIGN KEY (item_id) REFERENCES items(id) ON DELETE CASCADE
);
CREATE TABLE fullsizepreviewimages
(
    id SERIAL NOT NULL,
    preview_id integer NOT NULL,
    imagehash text NOT NULL,
    imagedata BYTEA NOT NULL,
    FOREIGN KEY (preview_id) REFERENCES previews(id) ON DELETE CASCADE
);
CREATE TABLE itemattributes
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    userid bigint NOT NULL,
    fullpathenc TEXT NOT NULL,
    directoryfullpathenc TEXT NOT NULL,
    attribute integer NOT NULL,
    value TEXT
);
CREATE TABLE repositoryattributes
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    userid bigint NOT NULL,
    fullpathenc TEXT NOT NULL,
    parentfullpathenc TEXT,
    attribute integer NOT NULL,
    value TEXT
);
CREATE TABLE tagattributes
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    userid bigint NOT NULL,
    tagid bigint NOT NULL,
    tagguid TEXT NOT NULL,
    attribute integer NOT NULL,
    value TEXT,
    FOREIGN KEY (tagid) REFERENCES tags(id) ON DELETE CASCADE
);
CREATE TABLE workspaceevents
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    userguid TEXT NOT NULL,
    username TEXT,
    transactionguid UUID,
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
    event BYTEA NOT NULL
);
CREATE FUNCTION notify_workspace_event_inserted() RETURNS trigger AS $$
BEGIN
    PERFORM pg_notify('workspace_event_insrted_event', NEW.id::text);
    RETURN NEW;
END;
$$ LANGUAGE plpgsql;
CREATE TRIGGER workspace_event_inserted AFTER INSERT ON workspaceevents
    FOR EACH ROW EXECUTE PROCEDURE notify_workspace_event_inserted();
CREATE TABLE customiconspackages
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    guid uuid NOT NULL UNIQUE,
    version TEXT,
    name TEXT
);
CREATE TABLE customicons
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    packageguid uuid NOT NULL,
    guid uuid NOT NULL,
    name TEXT,
    index integer NOT NULL,
    data TEXT
);
CREATE TABLE vcs_objects
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    item_id bigint NOT NULL,
    metadata TEXT,
    FOREIGN KEY (item_id) REFERENCES items(id) ON DELETE CASCADE
);
CREATE TABLE vcs_revisions
(
    id BIGSERIAL NOT NULL PRIMARY KEY,
    object_id bigint NOT NULL,
    revisionnumber integer NOT NULL,
    body TEXT,
    publishername TEXT,
    publisheremail TEXT,
    FOREIGN KEY (object_id) REFERENCES vcs_objects(id) ON DELETE CASCADE
);
CREATE TABLE IF NOT EXISTS ItemVersions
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "text" text NOT NULL,
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
);
CREATE TABLE IF NOT EXISTS dynamicsubsets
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
    "timestamp" timestamp without time zone NOT NULL DEFAULT timezone('utc'::text, now()),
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
);
