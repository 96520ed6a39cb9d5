/*
 * Builds the Entity Framework code-first mapping between the workspace's business objects and the
 * tables of an existing database, all placed in the "public" schema. The constructor turns off
 * EF's database initializer, so the schema is never created or changed from this model and every
 * table and column named here must already exist. OnModelCreating sets the schema and the case
 * convention, then hands the shared DbModelBuilder to one private Setup method per area: tags and
 * items, workspace events, versions, subsets, collections, custom properties, and item and version
 * feedback. Each Setup method sets keys, table names, renamed columns, ignored properties and
 * foreign keys for its own entity types.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

using Connecter.Components.Feedback;
using Connecter.Cryptography;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess.HostedWorkspace;

namespace Connecter.Teamwork.DataAccess
{
    internal class HostedWorkspaceMainDatabaseContext : DatabaseContextBase
    {
		#region Workspace Contexts

		public override int Priority
		{
			get { return 0; }
		}

		/// <summary>
		/// Takes an existing connection rather than a connection string name.
		/// </summary>
		public HostedWorkspaceMainDatabaseContext(DbConnection connection)
			: base(connection)
		{
			// The null initializer is registered for this context type as a whole, so EF neither
			// creates the database nor checks that the model matches it; a mapping mismatch shows
			// up only when a query or save runs.
			Database.SetInitializer<HostedWorkspaceMainDatabaseContext>(null);
		}
		#endregion

		#region OnModelCreating Method

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			// Applies to every table below, since none of them names its own schema.
			modelBuilder.HasDefaultSchema("public");

			modelBuilder.Conventions.Add(new ToLowerCaseConvention());

			// Repository Configuration
			modelBuilder.Entity<RepositoryEntity>()
				.HasKey(e => e.ID)
				.ToTable("Repositories")
				;

			SetupTagsAndItems(modelBuilder);

			// ItemAttribute Entity Configuration
			modelBuilder.Entity<ItemAttribute>()
				.HasKey(e => e.ID)
				.Ignore(e => e.FullPath)
				.Ignore(e => e.FileName)
				;

			// RepositoryAttribute Entity Configuration
			modelBuilder.Entity<RepositoryAttribute>()
				.HasKey(e => e.ID)
				.Ignore(e => e.FullPath)
				;

			// TagAttribute Entity Configuration
			modelBuilder.Entity<TagAttribute>()
				.HasKey(e => e.ID)
				;

			SetupWorkspaceEvents(modelBuilder);

			// Teamwork FullSizeImage Configuration
			modelBuilder.Entity<FullSizePreviewImage>()
				.HasKey(e => e.ID)
				.HasRequired(e => e.Preview)
				;

			SetupVersions(modelBuilder);
			
			SetupDynamicSubsets(modelBuilder);

			SetupItemCollections(modelBuilder);

			SetupCustomItemProperties(modelBuilder);

			SetupItemFeedback(modelBuilder);

			SetupVersionFeedback(modelBuilder);
		}

		/// <summary>
		/// Workspace event entities keep their originator property names in code while the stored
		/// columns are named for the user, UserGUID and UserName.
		/// </summary>
		private static void SetupWorkspaceEvents(DbModelBuilder modelBuilder)
		{
			modelBuilder.Entity<WorkspaceEventEntryEntity>()
				.ToTable("WorkspaceEvents")
				.HasKey(e => e.ID)
				.Property(e => e.OriginatorID).HasColumnName("UserGUID")
				;

			// A second Entity call is needed because Property ends the fluent chain; both calls
			// return configuration for the same type.
			modelBuilder.Entity<WorkspaceEventEntryEntity>()
				.Property(e => e.OriginatorName).HasColumnName("UserName")
				;
		}

		private static void SetupTagsAndItems(DbModelBuilder modelBuilder)
		{
			// OrderingPriority and IsRoot are ignored, so they are never read from or written to
			// the Tags table.
			var tagConfiguration = modelBuilder.Entity<TagEntity>()
				.ToTable("Tags")
				.HasKey(e => e.ID)
				.Ignore(e => e.OrderingPriority)
				.Ignore(e => e.IsRoot)
				;

			// Self-reference with no foreign key property on the entity: the parent link lives
			// only in the Parent_ID column. Cascade delete is off, so deleting a tag does not make
			// EF delete its children with it.
			tagConfiguration.HasOptional(t => t.Parent).WithMany(t => t.Children).Map(t => t.MapKey("Parent_ID")).WillCascadeOnDelete(false);

			// Item Configuration
			modelBuilder.Entity<ItemEntity>()
				.HasKey(e => e.ID)
				.ToTable("Items")
				.HasMany(e => e.Previews)
				;

			// Left key belongs to the TagEntity side and right key to the ItemEntity side, so a
			// row in Items_Tags holds Tag_ID then Item_ID; swapping the two calls would swap which
			// id lands in which column.
			tagConfiguration.HasMany(t => t.TaggedItems).WithMany(i => i.Tags).Map(m =>
																	{
																		m.MapLeftKey("Tag_ID");
																		m.MapRightKey("Item_ID");
																		m.ToTable("Items_Tags");
																	});

			// Preview Configuration
			modelBuilder.Entity<PreviewEntity>()
				.HasKey(e => e.ID)
				.ToTable("Previews")
				.Ignore(e => e.StringGuid)
				.HasRequired(e => e.Item)
				;
		}

		private static void SetupVersions(DbModelBuilder modelBuilder)
		{
			// Runs first in this group because the complex types it names appear in the version
			// and feedback tables that follow.
			SetupValueTypes(modelBuilder);

			SetupVersion(modelBuilder);

			SetupVersionPreview(modelBuilder);

			SetupVersionComment(modelBuilder);

			SetupVersionStatus(modelBuilder);

			SetupActivity(modelBuilder);

			SetupVariants(modelBuilder);
		}

		/// <summary>
		/// Naming a column on a complex type names it for every entity that holds that type, so
		/// VersionPublisher.Name is publishername wherever it is used instead of EF's default of
		/// property name plus underscore plus member name. An entity holding two values of the same
		/// complex type would therefore map both to the same column.
		/// </summary>
		private static void SetupValueTypes(DbModelBuilder modelBuilder)
		{
			modelBuilder.ComplexType<VersionPublisher>()
				.Property(c => c.Name).HasColumnName("publishername")
				;

			modelBuilder.ComplexType<VersionPublisher>()
				.Property(c => c.Guid).HasColumnName("publisherguid")
				;

			modelBuilder.ComplexType<FeedbackAuthor>()
				.Property(c => c.Name).HasColumnName("authorname")
				;

			modelBuilder.ComplexType<FeedbackAuthor>()
				.Property(c => c.Guid).HasColumnName("authorguid")
				;

			// Every SHA256Hash value is stored through its Value member in a column called hash.
			modelBuilder.ComplexType<SHA256Hash>()
				.Property(c => c.Value).HasColumnName("hash")
				;
		}

		private static void SetupVersion(DbModelBuilder modelBuilder)
		{
			var versionConfiguration = modelBuilder.Entity<VersionEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversions")
				;

			versionConfiguration.HasMany(e => e.Previews);

			versionConfiguration.HasMany(e => e.Statuses);

			versionConfiguration.HasMany(e => e.ActivityHistory);

			versionConfiguration.HasMany(e => e.Variants);

			// Only the item id column is renamed; the version's link to its item has no navigation
			// configured here.
			versionConfiguration.Property(e => e.ItemID).HasColumnName("item_id");
		}

		private static void SetupVersionPreview(DbModelBuilder modelBuilder)
		{
			var previewConfiguration = modelBuilder.Entity<VersionPreviewEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionpreviews")
				;

			// EF treats VersionID as the foreign key for the Version navigation by its naming
			// rule, navigation name plus the principal key name ID, so this rename moves the
			// foreign key itself to version_id.
			previewConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			// Required makes the version link mandatory, so a preview cannot be saved without a
			// version.
			previewConfiguration.HasRequired(e => e.Version);
		}

		private static void SetupVersionComment(DbModelBuilder modelBuilder)
		{
			var commentConfiguration = modelBuilder.Entity<VersionCommentEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversioncomments")
				;

			// Same pattern as the version previews: VersionID is the foreign key, stored as
			// version_id, and a comment must have a version.
			commentConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			commentConfiguration.HasRequired(e => e.Version);
		}

		private static void SetupVersionStatus(DbModelBuilder modelBuilder)
		{
			var statusConfiguration = modelBuilder.Entity<VersionStatusEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionstatuses")
				;

			statusConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			statusConfiguration.HasRequired(e => e.Version);
		}

		private static void SetupActivity(DbModelBuilder modelBuilder)
		{
			var activityConfiguration = modelBuilder.Entity<VersionActivityEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionevents")
				;

			activityConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			activityConfiguration.HasRequired(e => e.Version);
		}

		private static void SetupVariants(DbModelBuilder modelBuilder)
		{
			var variantConfiguration = modelBuilder.Entity<VersionVariantEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionvariants")
				;

			// Variants follow the same version_id pattern and in turn own their own previews.
			variantConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			variantConfiguration.HasRequired(e => e.Version);

			variantConfiguration.HasMany(e => e.Previews);

			var variantPreviewConfiguration = modelBuilder.Entity<VersionVariantPreviewEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionvariantpreviews")
				;

			// VariantID pairs with the Variant navigation by the same naming rule, so variant
			// previews hang off variant_id.
			variantPreviewConfiguration.Property(e => e.VariantID).HasColumnName("variant_id");

			variantPreviewConfiguration.HasRequired(e => e.Variant);
		}

		private static void SetupDynamicSubsets(DbModelBuilder modelBuilder)
		{
			modelBuilder.Entity<DynamicSubsetEntity>()
				.HasKey(e => e.ID)
				.ToTable("DynamicSubsets")
				;
		}

		/// <summary>
		/// The link between items and collections is modelled as its own entity rather than as a
		/// plain many-to-many, so the join table's rows can be queried and saved directly.
		/// </summary>
		private static void SetupItemCollections(DbModelBuilder modelBuilder)
		{
			// many-to-many table between Items and ItemCollections
			var itemToItemColConfiguration = modelBuilder.Entity<ItemsItemCollectionsEntity>()
				.ToTable("items_itemscollections")
				;

			itemToItemColConfiguration.Property(e => e.ItemID).HasColumnName("Item_ID");

			itemToItemColConfiguration.Property(e => e.ItemCollectionID).HasColumnName("ItemsCollection_ID");

			// Composite key: an item can be linked to a given collection at most once, and a
			// second link with the same pair is a key conflict.
			itemToItemColConfiguration.HasKey(t => new { t.ItemCollectionID, t.ItemID });

			// ItemCollectionID is both part of the key and the foreign key to the collection,
			// stored as ItemsCollection_ID.
			itemToItemColConfiguration.HasRequired(e => e.ItemCollection)
				.WithMany(e => e.ItemsItemCollections)
				.HasForeignKey(e => e.ItemCollectionID)
				;

			// ItemCollectionGroups
			modelBuilder.Entity<ItemCollectionGroupEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemscollectiongroups")
				;

			// ItemCollections
			var itemColConfiguration = modelBuilder.Entity<ItemCollectionEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemscollections")
				;

			itemColConfiguration.HasMany(e => e.ItemsItemCollections);

			// The group link is kept as a plain id column; no navigation to the group is
			// configured.
			itemColConfiguration.Property(e => e.GroupID).HasColumnName("ItemsCollectionGroup_ID");
		}

		private static void SetupCustomItemProperties(DbModelBuilder modelBuilder)
		{
			// CustomPropertyValue
			modelBuilder.Entity<CustomPropertyDefinitionValueEntity>()
				.HasKey(e => e.ID)
				.ToTable("sharedcustompropertydefinitionvalues")
				;

			// CustomPropertyDefinition Configuration
			var definitionConfiguration = modelBuilder.Entity<CustomPropertyDefinitionEntity>()
				.HasKey(e => e.ID)
				.ToTable("custompropertydefinitions")
				;

			// MapKey adds custompropertydefinition_id as a column with no matching property on the
			// value entity, and WithRequired means every shared value must belong to a definition.
			definitionConfiguration.HasMany(d => d.Values).WithRequired(e => e.Definition).Map(d => d.MapKey("custompropertydefinition_id"));

			// CustomPropertyInstance Configuration
			var instanceConfiguration = modelBuilder.Entity<CustomPropertyInstanceEntity>()
				.HasKey(e => e.ID)
				.ToTable("customitempropertyinstances")
				;

			// Instances carry three ids as plain properties, each renamed to its column; no
			// navigations are mapped for them here.
			instanceConfiguration.Property(e => e.ItemID).HasColumnName("item_id");

			instanceConfiguration.Property(e => e.SharedCustomPropertyValueID).HasColumnName("custompropertydefinitionvalue_id");

			instanceConfiguration.Property(e => e.CustomPropertyDefinitionID).HasColumnName("custompropertydefinition_id");
		}

		/// <summary>
		/// Item feedback is a tree of context, comments, replies and connecter paths, each in its
		/// own table and linked only by foreign key columns that have no properties on the
		/// entities.
		/// </summary>
		private static void SetupItemFeedback(DbModelBuilder modelBuilder)
		{
			var baseFeedbackContextConfiguration = modelBuilder.Entity<ItemFeedbackContextEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemfeedbackcontexts")
				;

			baseFeedbackContextConfiguration.Property(e => e.ItemID).HasColumnName("item_id");

			var baseFeedbackCommentConfiguration = modelBuilder.Entity<FeedbackCommentEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemfeedbackcomments")
				;

			var baseFeedbackReplyConfiguration = modelBuilder.Entity<FeedbackReplyEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemfeedbackreplies")
				;

			var baseFeedbackCommentConnecterPathConfiguration = modelBuilder.Entity<FeedbackCommentConnecterPathEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemfeedbackcommentconnecterpaths")
				;

			var baseFeedbackReplyConnecterPathConfiguration = modelBuilder.Entity<FeedbackReplyConnecterPathEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemfeedbackreplyconnecterpaths")
				;

			// Each comment must belong to one context through itemfeedbackcontext_id.
			baseFeedbackContextConfiguration.HasMany(d => d.Comments).WithRequired(e => e.FeedbackContext).Map(d => d.MapKey("itemfeedbackcontext_id"));

			baseFeedbackCommentConfiguration.HasMany(d => d.Replies).WithRequired(e => e.Comment).Map(d => d.MapKey("itemfeedbackcomment_id"));
			// Comment paths and replies both point at their comment through columns named
			// itemfeedbackcomment_id, each in its own table.
			baseFeedbackCommentConfiguration.HasMany(d => d.ConnecterPaths).WithRequired(e => e.Comment).Map(e => e.MapKey("itemfeedbackcomment_id"));

			// Reply paths are a separate table from comment paths, so a path belongs to either a
			// comment or a reply, never to both through one row.
			baseFeedbackReplyConfiguration.HasMany(d => d.ConnecterPaths).WithRequired(e => e.Reply).Map(e => e.MapKey("itemfeedbackreply_id"));
		}

		/// <summary>
		/// Mirrors SetupItemFeedback for versions: the same tree shape with itemversion table and
		/// key prefixes, keyed to version_id instead of item_id; a change to one method does not
		/// carry over to the other.
		/// </summary>
		private static void SetupVersionFeedback(DbModelBuilder modelBuilder)
		{
			var versionFeedbackContextConfiguration = modelBuilder.Entity<VersionFeedbackContextEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionfeedbackcontexts")
				;

			// The version feedback context stores its version through version_id.
			versionFeedbackContextConfiguration.Property(e => e.VersionID).HasColumnName("version_id");

			var versionFeedbackCommentConfiguration = modelBuilder.Entity<VersionFeedbackCommentEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionfeedbackcomments")
				;

			var versionFeedbackReplyConfiguration = modelBuilder.Entity<VersionFeedbackReplyEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionfeedbackreplies")
				;

			var versionFeedbackCommentConnecterPathConfiguration = modelBuilder.Entity<VersionFeedbackCommentConnecterPathEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionfeedbackcommentconnecterpaths")
				;

			var versionFeedbackReplyConnecterPathConfiguration = modelBuilder.Entity<VersionFeedbackReplyConnecterPathEntity>()
				.HasKey(e => e.ID)
				.ToTable("itemversionfeedbackreplyconnecterpaths")
				;

			// Comments, replies and paths link upward through columns that have no properties on
			// the entities, as in the item feedback tree.
			versionFeedbackContextConfiguration.HasMany(d => d.Comments).WithRequired(e => e.FeedbackContext).Map(d => d.MapKey("itemversionfeedbackcontext_id"));

			versionFeedbackCommentConfiguration.HasMany(d => d.Replies).WithRequired(e => e.Comment).Map(d => d.MapKey("itemversionfeedbackcomment_id"));
			versionFeedbackCommentConfiguration.HasMany(d => d.ConnecterPaths).WithRequired(e => e.Comment).Map(e => e.MapKey("itemversionfeedbackcomment_id"));

			versionFeedbackReplyConfiguration.HasMany(d => d.ConnecterPaths).WithRequired(e => e.Reply).Map(e => e.MapKey("itemversionfeedbackreply_id"));
		}
		#endregion
	}
}
