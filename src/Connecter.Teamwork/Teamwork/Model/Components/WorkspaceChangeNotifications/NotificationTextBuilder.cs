/*
 * Turns workspace change events into one-line activity texts made of a time stamp, a quoted user
 * name and a short description. The constructor fills a lookup table that maps each handled event
 * type to a private mapper method. TryBuildNotificationText picks the mapper for the event's
 * runtime type and formats what it returns. Many mappers resolve guids through the tag tree, the
 * catalogued items container or the custom property definitions container. When such a lookup
 * finds nothing, the mapper returns an empty result and no text is produced for that event.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Model.Components.WorkspaceChangeNotifications
{
    /// <summary>
    /// Holds no mutable state: the three injected lookups and the mapper table are assigned once in
    /// the constructor and only read afterwards.
    /// </summary>
    internal class NotificationTextBuilder
    {
    	/// <summary>
    	/// The three containers are stored before the table is built. The mapper delegates read
    	/// them only when invoked, so the table itself does not depend on the container contents at
    	/// construction time.
    	/// </summary>
    	public NotificationTextBuilder( ITagsTree tagsTree, ICataloguedItemsContainer cataloguedItemsContainer, ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer )
    	{
    		mTagsTree = tagsTree;
			mCataloguedItemsContainer = cataloguedItemsContainer;
			mCustomPropertyDefinitionsContainer = customPropertyDefinitionsContainer;
			// The table is built once per instance. Its delegates are bound to this instance, so
			// they read this builder's containers.
			mMappers = InitializeMappers();
    	}

		/// <summary>
		/// Returns true only for event types registered in the table. A true result does not
		/// promise a non-null text, because a mapper can still return an empty result when its
		/// lookups fail.
		/// </summary>
		public bool CanBuild( IWorkspaceEvent evnt )
		{
			// The lookup uses the exact runtime type. A subclass of a registered event type is not
			// found unless it is registered itself.
			return mMappers.ContainsKey( evnt.GetType() );
		}

		/// <summary>
		/// Returns null for an unregistered event type or an empty mapper result; otherwise returns
		/// the formatted line. When includeDate is false, only the time of day is printed, so the
		/// caller decides whether the date is needed.
		/// </summary>
		public string TryBuildNotificationText( string userName, IWorkspaceEvent evnt, DateTime date, bool includeDate = false )
		{
			Func<IWorkspaceEvent, MapNotificationTextResult> mapper;
			// Calling GetType on a null event throws a NullReferenceException before any lookup
			// happens.
			if( !mMappers.TryGetValue( evnt.GetType(), out mapper ) )
			{
				return null;
			}

			// Each mapper casts the event to the concrete type it was registered for. Registering
			// a mapper under the wrong type therefore surfaces here as an InvalidCastException.
			var result = mapper( evnt );

			// Mappers signal "nothing worth reporting" this way, for example when a referenced tag
			// or item can no longer be resolved.
			if( result.IsEmpty )
			{
				return null;
			}

			// A user name carried by the result overrides the userName argument. The feedback and
			// version mappers use this to name the author or publisher instead of the caller's
			// user. Example: 9:05 with includeDate false, caller user 'editor', text "added root
			// folder 'Assets'" gives "09:05  'editor' added root folder 'Assets'". The two spaces
			// after the time come straight from the format string.
			return string.Format( "{0}  '{1}' {2}", includeDate ? date.ToString( "dd.MM.yyyy HH:mm" ) : date.ToString( "HH:mm" )
                , result.UserName.IsNullOrEmpty() ? userName : result.UserName, result.Text );
		}

		#region Private
		/// <summary>
		/// Every entry pairs an event type with the method that reads that type's fields. A new
		/// event type needs both a mapper and a line here, or CanBuild returns false for it.
		/// </summary>
		private ImmutableDictionary<Type, Func<IWorkspaceEvent, MapNotificationTextResult>> InitializeMappers()
		{
			// A builder lets the entries be added one by one before a single immutable dictionary
			// is produced. Adding the same type twice throws an ArgumentException from Add.
			var mappers = ImmutableDictionary.CreateBuilder<Type, Func<IWorkspaceEvent, MapNotificationTextResult>>();
			mappers.Add( typeof( RepositoryAddedWorkspaceEvent ), MapRepositoryAdded );
			mappers.Add( typeof( RepositoryRemovedWorkspaceEvent ), MapRepositoryRemoved );
			mappers.Add( typeof( RepositoryFullPathChangedWorkspaceEvent ), MapRepositoryFullPathChanged );
			mappers.Add( typeof( RepositoriesMergedWorkspaceEvent ), MapRepositoriesMerged );
			mappers.Add( typeof( RepositoryColorChangedWorkspaceEvent ), MapRepositoryColorChanged );
			mappers.Add( typeof( CategoryAddedWorkspaceEvent ), MapCategoryAdded );
			mappers.Add( typeof( CategoryRemovedWorkspaceEvent ), MapCategoryRemoved );
			mappers.Add( typeof( CategoryChangedWorkspaceEvent ), MapCategoryChanged );
			mappers.Add( typeof( CategoryMovedWorkspaceEvent ), MapCategoryMoved );
			mappers.Add( typeof( ItemsRemovedWorkspaceEvent ), MapItemRemoved );
			mappers.Add( typeof( ItemChangedWorkspaceEvent ), MapItemChanged );
			mappers.Add( typeof( ItemPreviewsAddedWorkspaceEvent ), MapItemPreviewsAdded );
			mappers.Add( typeof( ItemPreviewsRemovedWorkspaceEvent ), MapItemPreviewsRemoved );
			mappers.Add( typeof( ItemsAddedToCategoryWorkspaceEvent ), MapItemsAddedToCategory );
			mappers.Add( typeof( ItemsRemovedFromCategoryWorkspaceEvent ), MapItemsRemovedFromCategory );
			mappers.Add( typeof( ItemRatingChangedWorkspaceEvent ), MapItemRatingChanged );
			mappers.Add( typeof( ItemVersionsAddedWorkspaceEvent ), MapItemVersionsAdded );
			mappers.Add( typeof( ItemVersionsRemovedWorkspaceEvent ), MapItemVersionsRemoved );
			mappers.Add( typeof( ItemVersionStatusesChangedWorkspaceEvent ), MapItemVersionStatusesChanged );
			mappers.Add( typeof( ItemVersionStatusRemovedWorkspaceEvent ), MapItemVersionStatusRemoved );
			mappers.Add( typeof( ItemVersionCommentAddedWorkspaceEvent ), MapItemVersionCommentAdded );
			mappers.Add( typeof( ItemVersionVariantAddedWorkspaceEvent ), MapVersionVariantAdded );
			mappers.Add( typeof( ItemVersionVariantRemovedWorkspaceEvent ), MapVersionVariantRemoved );
			mappers.Add( typeof( CustomPropertyDefinitionAddedWorkspaceEvent ), MapCustomPropertyDefinitionAdded );
			mappers.Add( typeof( CustomPropertyDefinitionRemovedWorkspaceEvent ), MapCustomPropertyDefinitionRemoved );
			mappers.Add( typeof( CustomItemPropertyInstanceAddedWorkspaceEvent ), MapItemCustomPropertyInstanceAdded );
			mappers.Add( typeof( CustomItemPropertyInstanceRemovedWorkspaceEvent ), MapItemCustomPropertyInstanceRemoved );
			mappers.Add( typeof( CustomPropertyDefinitionRenamedWorkspaceEvent ), MapCustomPropertyDefinitionRenamesWorkspaceEvent );
			mappers.Add( typeof( SharedCustomPropertyValueUpdatedWorkspaceEvent ), MapSharedCustomPropertyValueUpdatedWorkspaceEvent );
			mappers.Add( typeof( SharedCustomItemPropertyInstanceAddedWorkspaceEvent ), MapSharedItemCustomPropertyInstanceAdded );
			mappers.Add( typeof( SharedCustomItemPropertyInstanceRemovedWorkspaceEvent ), MapSharedItemCustomPropertyInstanceRemoved );
			mappers.Add( typeof( CustomItemPropertyInstanceValueUpdatedWorkspaceEvent ), MapCustomItemPropertyInstanceValueUpdated );
			mappers.Add( typeof( CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent ), MapCustomItemPropertyInstanceSharedValueUpdated );
			mappers.Add( typeof( ItemFeedbackCommentStatusChangedWorkspaceEvent ), MapItemFeedbackCommentStatusChangedEvent );
			mappers.Add( typeof( ItemFeedbackCommentAddedWorkspaceEvent ), MapItemFeedackCommentAddedWorkspaceEvent );
			mappers.Add( typeof( ItemFeedbackCommentReplyAddedWorkspaceEvent ), MapItemFeedackCommentReplyAddedWorkspaceEvent );
			mappers.Add( typeof( ItemVersionFeedbackCommentStatusChangedWorkspaceEvent ), MapItemVersionFeedbackCommentStatusChangedEvent );
			mappers.Add( typeof( ItemVersionFeedbackCommentAddedWorkspaceEvent ), MapItemVersionFeedackCommentAddedWorkspaceEvent );
			mappers.Add( typeof( ItemVersionFeedbackCommentReplyAddedWorkspaceEvent ), MapItemVersionFeedackCommentReplyAddedWorkspaceEvent );
			// The returned dictionary is never modified afterwards, so the set of handled types is
			// fixed for the life of the builder.
			return mappers.ToImmutable();
		}

		/// <summary>
		/// Only the last segment of the repository path, its Name, is shown, not the full path.
		/// </summary>
		private MapNotificationTextResult MapRepositoryAdded( IWorkspaceEvent evnt )
		{
			var repositoryAdded = (RepositoryAddedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "added root folder '{0}'", DirectoryPath.Create( repositoryAdded.RepositoryFullPath ).Name ) );
		}

		private MapNotificationTextResult MapRepositoryRemoved( IWorkspaceEvent evnt )
		{
			var repositoryRemoved = (RepositoryRemovedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "removed folder '{0}'", DirectoryPath.Create( repositoryRemoved.RepositoryFullPath ).Name ) );
		}

		/// <summary>
		/// Chooses between "renamed" and "relocated" by comparing the parent directories of the old
		/// and new repository paths.
		/// </summary>
		private MapNotificationTextResult MapRepositoryFullPathChanged( IWorkspaceEvent evnt )
		{
			var fullpathChanged = (RepositoryFullPathChangedWorkspaceEvent)evnt;
			var oldPath = DirectoryPath.Create( fullpathChanged.RepositoryFullPath );
			var newPath = DirectoryPath.Create( fullpathChanged.NewFullPath );
			// When the old path has no parent, the two count as the same directory only if the new
			// path has none either. Otherwise the parents are compared with ==. Example: moving
			// from a folder under one parent to a sibling under the same parent reports a rename.
			// A different parent reports a relocation, though the message shows only the two
			// names.
			var sameDir = oldPath.Parent == null ? newPath.Parent == null : oldPath.Parent == newPath.Parent;
			if( sameDir )
			{
				return MapNotificationTextResult.WithText( string.Format( "renamed folder '{0}' to '{1}'", oldPath.Name, newPath.Name ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "relocated folder '{0}' to '{1}'", oldPath.Name, newPath.Name ) );
		}

		/// <summary>
		/// Names the folder but not the colour; the event's colour values are not read.
		/// </summary>
		private MapNotificationTextResult MapRepositoryColorChanged( IWorkspaceEvent evnt )
		{
			var colorChanged = (RepositoryColorChangedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "changed folder '{0}' color", DirectoryPath.Create( colorChanged.RepositoryFullPath ).Name ) );
		}

		/// <summary>
		/// Both the source and the target repository are reduced to their last path segment.
		/// </summary>
		private MapNotificationTextResult MapRepositoriesMerged( IWorkspaceEvent evnt )
		{
			var merged = (RepositoriesMergedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "merged folder '{0}' with '{1}'", DirectoryPath.Create( merged.RepositoryFullPath ).Name, DirectoryPath.Create( merged.TargetRepositoryFullPath ).Name ) );
		}

		/// <summary>
		/// Root tags are reported straight from the event. Subtags need their parent resolved
		/// through the tag tree for its name.
		/// </summary>
		private MapNotificationTextResult MapCategoryAdded( IWorkspaceEvent evnt )
		{
			var categoryEvent = (CategoryAddedWorkspaceEvent)evnt;
			// An absent parent guid marks a root tag, so no tag tree lookup is needed.
			if( categoryEvent.ParentGuid.IsNullOrEmpty() )
			{
				return MapNotificationTextResult.WithText( string.Format( "added root tag '{0}'", categoryEvent.Name ) );
			}
			// If the parent tag cannot be found in the tree, the event yields an empty result and
			// no notification.
			var parentCategory = mTagsTree.TryGetTagByGuid( categoryEvent.ParentGuid.ToGuid() );
			if( parentCategory == null )
			{
				return MapNotificationTextResult.Empty();
			}
			return MapNotificationTextResult.WithText( string.Format( "added subtag '{0}' to {1}", categoryEvent.Name, parentCategory.Name ) );
		}

		private MapNotificationTextResult MapCategoryRemoved( IWorkspaceEvent evnt )
		{
			var categoryEvent = (CategoryRemovedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "deleted tag '{0}'", categoryEvent.CategoryName ) );
		}

		/// <summary>
		/// Dispatches on the changed property name. Name, Icon and Color produce texts; any other
		/// property gives an empty result.
		/// </summary>
		private MapNotificationTextResult MapCategoryChanged( IWorkspaceEvent evnt )
		{
			var categoryEvent = (CategoryChangedWorkspaceEvent)evnt;
			// A rename is reported with the new value from the event and is checked before the
			// tree lookup. It is therefore reported even when the tag cannot be resolved.
			if( categoryEvent.PropertyName == "Name" )
			{
				return MapNotificationTextResult.WithText( string.Format( "renamed a tag to '{0}'", categoryEvent.PropertyValue ) );
			}
			// Icon and colour changes need the tag's current name from the tree, so an unknown tag
			// suppresses them.
			var category = mTagsTree.TryGetTagByGuid( categoryEvent.CategoryGuid.ToGuid() );
			if( category == null )
			{
				return MapNotificationTextResult.Empty();
			}
			if( categoryEvent.PropertyName == "Icon" )
			{
				return MapNotificationTextResult.WithText( string.Format( "changed icon of tag '{0}'", category.Name ) );
			}
			if( categoryEvent.PropertyName == "Color" )
			{
				return MapNotificationTextResult.WithText( string.Format( "chagned Color of tag '{0}'", category.Name ) );
			}
			// Reached for any property name other than the three handled ones.
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Both the moved tag and, if present, its new parent must resolve in the tag tree. A
		/// failed lookup on either gives an empty result.
		/// </summary>
		private MapNotificationTextResult MapCategoryMoved( IWorkspaceEvent evnt )
		{
			var categoryEvent = (CategoryMovedWorkspaceEvent)evnt;
			var category = mTagsTree.TryGetTagByGuid( categoryEvent.CategoryGuid.ToGuid() );
			if( category == null )
			{
				return MapNotificationTextResult.Empty();
			}
			// An absent parent guid means the tag was moved to the top level.
			if( categoryEvent.ParentGuid.IsNullOrEmpty() )
			{
				return MapNotificationTextResult.WithText( string.Format( "moved tag '{0}' to roots", category.Name ) );
			}
			var parentCategory = mTagsTree.TryGetTagByGuid( categoryEvent.ParentGuid.ToGuid() );
			if( parentCategory == null )
			{
				return MapNotificationTextResult.Empty();
			}
			return MapNotificationTextResult.WithText( string.Format( "moved tag '{0}' to '{1}'", category.Name, parentCategory.Name ) );
		}

		/// <summary>
		/// Reports the removed file by name when the event holds exactly one item. Any other count,
		/// zero included, uses the count form, e.g. three items give "removed 3 files".
		/// </summary>
		private MapNotificationTextResult MapItemRemoved( IWorkspaceEvent evnt )
		{
			var itemEvent = (ItemsRemovedWorkspaceEvent)evnt;
			// Count() may enumerate the sequence, and First() below enumerates it again for the
			// single-item case.
			var count = itemEvent.Items.Count();
			if( count == 1 )
			{
				// Only the file name part of the item's full path is shown.
				return MapNotificationTextResult.WithText( string.Format( "removed file '{0}'", FilePath.Create( itemEvent.Items.First().FullPath ).FileName ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "removed {0} files", count ) );
		}

		/// <summary>
		/// Handles only Description and FullPath changes; any other property name returns an empty
		/// result.
		/// </summary>
		private MapNotificationTextResult MapItemChanged( IWorkspaceEvent evnt )
		{
			var itemChanged = (ItemChangedWorkspaceEvent)evnt;
			if( itemChanged.PropertyName == "Description" )
			{
				return MapNotificationTextResult.WithText( string.Format( "changed file '{0}' description", FilePath.Create( itemChanged.ItemFullPath ).FileName ) );
			}
			// For a path change, OldPropertyValue holds the previous full path and PropertyValue
			// the new one.
			if( itemChanged.PropertyName == "FullPath" )
			{
				var oldPath = FilePath.Create( itemChanged.OldPropertyValue );
				var newPath = FilePath.Create( itemChanged.PropertyValue );
				// Same directory means the file name changed, which is reported as a rename. A
				// different directory is reported as a relocation, whatever the file name is.
				var sameDir = oldPath.DirectoryPath == newPath.DirectoryPath;
				if( sameDir )
				{
					return MapNotificationTextResult.WithText( string.Format( "renamed file '{0}' to '{1}'", oldPath.FileName, newPath.FileName ) );
				}
				return MapNotificationTextResult.WithText( string.Format( "relocated file '{0}' to '{1}'", oldPath.FileName, newPath.FileName ) );
			}
			// Any other changed property produces no notification.
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Describes previews attached to a file. A single preview is named, and larger counts are
		/// summarised.
		/// </summary>
		private MapNotificationTextResult MapItemPreviewsAdded( IWorkspaceEvent evnt )
		{
			var previewsEvent = (ItemPreviewsAddedWorkspaceEvent)evnt;
			var itemPath = FilePath.Create( previewsEvent.ItemFullPath );
			// Preview paths are strings here; the single one is turned into a FilePath via
			// ToFilePath to take its file name.
			var count = previewsEvent.PreviewFullPaths.Count();
			if( count == 1 )
			{
				return MapNotificationTextResult.WithText( string.Format( "added '{0}' as preview to file '{1}'", previewsEvent.PreviewFullPaths.First().ToFilePath().FileName, itemPath.FileName ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "added {0} previews to file '{1}'", count, itemPath.FileName ) );
		}

		/// <summary>
		/// Mirrors MapItemPreviewsAdded, but the removed previews are objects with a FullPath
		/// rather than plain path strings.
		/// </summary>
		private MapNotificationTextResult MapItemPreviewsRemoved( IWorkspaceEvent evnt )
		{
			var previewsEvent = (ItemPreviewsRemovedWorkspaceEvent)evnt;
			var itemPath = FilePath.Create( previewsEvent.ItemFullPath );
			// Length is read directly, so Previews is an array.
			var count = previewsEvent.Previews.Length;
			if( count == 1 )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed preview '{0}' from file '{1}'", FilePath.Create( previewsEvent.Previews.First().FullPath ).FileName, itemPath.FileName ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "removed {0} previews from file '{1}'", count, itemPath.FileName ) );
		}

		/// <summary>
		/// The tag lookup comes first. If the tag is unknown, nothing is reported, whatever the
		/// number of items.
		/// </summary>
		private MapNotificationTextResult MapItemsAddedToCategory( IWorkspaceEvent evnt )
		{
			var itemsAddedEvent = (ItemsAddedToCategoryWorkspaceEvent)evnt;
			// The category guid is converted with ToGuid before the tag tree lookup, as in the
			// other tag mappers.
			var category = mTagsTree.TryGetTagByGuid( itemsAddedEvent.CategoryGuid.ToGuid() );
			if( category == null )
			{
				return MapNotificationTextResult.Empty();
			}
			var count = itemsAddedEvent.Items.Count();
			if( count == 1 )
			{
				return MapNotificationTextResult.WithText( string.Format( "added file '{0}' to tag '{1}'", FilePath.Create( itemsAddedEvent.Items.First().FullPath ).FileName, category.Name ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "added {0} files to tag '{1}'", count, category.Name ) );
		}

		/// <summary>
		/// Like MapItemsAddedToCategory but driven by a sequence of full path strings rather than
		/// item objects.
		/// </summary>
		private MapNotificationTextResult MapItemsRemovedFromCategory( IWorkspaceEvent evnt )
		{
			var itemsRemovedFromCategoryEvent = (ItemsRemovedFromCategoryWorkspaceEvent)evnt;
			// The item count is taken before the tag lookup, so the sequence is counted even when
			// the result ends up empty.
			var nItems = itemsRemovedFromCategoryEvent.ItemFullPaths.Count();
			var category = mTagsTree.TryGetTagByGuid( itemsRemovedFromCategoryEvent.CategoryGuid.ToGuid() );
			if( category == null )
			{
				return MapNotificationTextResult.Empty();
			}
			if( nItems == 1 )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed '{0}' from tag '{1}'", FilePath.Create( itemsRemovedFromCategoryEvent.ItemFullPaths.First() ).FileName, category.Name ) );
			}
			return MapNotificationTextResult.WithText( string.Format( "removed {0} files from tag '{1}'", itemsRemovedFromCategoryEvent.ItemFullPaths.Count(), category.Name ) );
		}

		/// <summary>
		/// Only tells whether a rating was removed or set. The rating value itself is not included
		/// in the text.
		/// </summary>
		private MapNotificationTextResult MapItemRatingChanged( IWorkspaceEvent evnt )
		{
			var itemRatingChanged = (ItemRatingChangedWorkspaceEvent)evnt;
			// ItemRating.None selects the "removed rating" wording. Every other rating value gives
			// "rated file". The file name comes from Path.GetFileName on the event's full path.
			return MapNotificationTextResult.WithText( itemRatingChanged.NewRating == ItemRating.None ? string.Format( "removed rating of file '{0}'", System.IO.Path.GetFileName( itemRatingChanged.ItemFullPath ) ) : string.Format( "rated file '{0}'", System.IO.Path.GetFileName( itemRatingChanged.ItemFullPath ) ) );
		}

		/// <summary>
		/// Uses the file name and publisher carried by the event, with no container lookup. It
		/// therefore never returns an empty result, and the publisher name replaces the caller's
		/// user name.
		/// </summary>
		private MapNotificationTextResult MapItemVersionsAdded( IWorkspaceEvent evnt )
		{
			var addedEvnt = (ItemVersionsAddedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithTextAndUser( string.Format( "added new version to {0}", addedEvnt.FileName ), addedEvnt.Publisher.Name );
		}

		/// <summary>
		/// The item must still be in the catalogued items container to get its file name. Otherwise
		/// the event is dropped.
		/// </summary>
		private MapNotificationTextResult MapItemVersionsRemoved( IWorkspaceEvent evnt )
		{
			var removedEvnt = (ItemVersionsRemovedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( removedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed '{0}' from version control", item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// The publisher named on the event becomes the user shown in the notification.
		/// </summary>
		private MapNotificationTextResult MapItemVersionCommentAdded( IWorkspaceEvent evnt )
		{
			var commentEvnt = (ItemVersionCommentAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( commentEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "commented on '{0}'", item.FileName ), commentEvnt.Publisher.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// The workflow name and the new status name both come from the event's StatusDetails. Only
		/// the file name needs the container.
		/// </summary>
		private MapNotificationTextResult MapItemVersionStatusesChanged( IWorkspaceEvent evnt )
		{
			var statusChangedEvnt = (ItemVersionStatusesChangedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( statusChangedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "changed the {0} workflow status of '{1}' to '{2}'", statusChangedEvnt.StatusDetails.WorkflowName, item.FileName, statusChangedEvnt.StatusDetails.Name ) );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemVersionStatusRemoved( IWorkspaceEvent evnt )
		{
			var statusRemovedEvnt = (ItemVersionStatusRemovedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( statusRemovedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "remove the {0} workflow status of '{1}''", statusRemovedEvnt.WorkflowName, item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// As with added versions, the publisher replaces the caller's user name. Here the item
		/// must resolve in the container, though.
		/// </summary>
		private MapNotificationTextResult MapVersionVariantAdded( IWorkspaceEvent evnt )
		{
			var addedEvnt = (ItemVersionVariantAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( addedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "added new variant to {0}", item.FileName ), addedEvnt.Publisher.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapVersionVariantRemoved( IWorkspaceEvent evnt )
		{
			var removedEvnt = (ItemVersionVariantRemovedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( removedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed a variant from {0}", item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Uses the property name carried by the event, so no definitions lookup is needed.
		/// </summary>
		private MapNotificationTextResult MapCustomPropertyDefinitionAdded( IWorkspaceEvent evnt )
		{
			var addedEvnt = (CustomPropertyDefinitionAddedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "added custom property {0}", addedEvnt.Name ) );
		}

		private MapNotificationTextResult MapCustomPropertyDefinitionRemoved( IWorkspaceEvent evnt )
		{
			var removedEvnt = (CustomPropertyDefinitionRemovedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "removed custom property {0}", removedEvnt.Name ) );
		}

		/// <summary>
		/// The item and the definition are looked up by guids that are converted with ToGuid first.
		/// Both must be found for any text to be produced.
		/// </summary>
		private MapNotificationTextResult MapItemCustomPropertyInstanceAdded( IWorkspaceEvent evnt )
		{
			var addedEvnt = (CustomItemPropertyInstanceAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( addedEvnt.ItemGuid.ToGuid() );
			var definition = mCustomPropertyDefinitionsContainer.GetByGuid( addedEvnt.DefinitionGuid.ToGuid() );
			// If either the item or the definition is missing, the result is empty.
			if( item != null && definition != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "added custom property {0} to {1}", definition.Name, item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemCustomPropertyInstanceRemoved( IWorkspaceEvent evnt )
		{
			var removedEvnt = (CustomItemPropertyInstanceRemovedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( removedEvnt.ItemGuid.ToGuid() );
			var definition = mCustomPropertyDefinitionsContainer.GetByGuid( removedEvnt.DefinitionGuid.ToGuid() );
			if( item != null && definition != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed custom property {0} to {1}", definition.Name, item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Uses the same lookup pattern and wording as the non-shared instance-added mapper.
		/// </summary>
		private MapNotificationTextResult MapSharedItemCustomPropertyInstanceAdded( IWorkspaceEvent evnt )
		{
			var addedEvnt = (SharedCustomItemPropertyInstanceAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( addedEvnt.ItemGuid.ToGuid() );
			var definition = mCustomPropertyDefinitionsContainer.GetByGuid( addedEvnt.DefinitionGuid.ToGuid() );
			if( item != null && definition != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "added custom property {0} to {1}", definition.Name, item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Both the old and the new name are taken from the event, so the definitions container is
		/// not consulted.
		/// </summary>
		private MapNotificationTextResult MapCustomPropertyDefinitionRenamesWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var renamedEvnt = (CustomPropertyDefinitionRenamedWorkspaceEvent)evnt;
			return MapNotificationTextResult.WithText( string.Format( "renamed property {0} to {1}", renamedEvnt.OldName, renamedEvnt.NewName ) );
		}

		private MapNotificationTextResult MapSharedItemCustomPropertyInstanceRemoved( IWorkspaceEvent evnt )
		{
			var removedEvnt = (SharedCustomItemPropertyInstanceRemovedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( removedEvnt.ItemGuid.ToGuid() );
			var definition = mCustomPropertyDefinitionsContainer.GetByGuid( removedEvnt.DefinitionGuid.ToGuid() );
			if( item != null && definition != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "removed custom property {0} to {1}", definition.Name, item.FileName ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Reports a shared value change with both the old and the new value as carried on the
		/// event.
		/// </summary>
		private MapNotificationTextResult MapSharedCustomPropertyValueUpdatedWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var valueUpdated = (SharedCustomPropertyValueUpdatedWorkspaceEvent)evnt;
			// Finds the definition by scanning the container with FirstOrDefault and comparing
			// guids, rather than through GetByGuid. ToGuid is evaluated again for each definition
			// checked.
			var definition = mCustomPropertyDefinitionsContainer.FirstOrDefault( d => d.Guid == valueUpdated.DefinitionGuid.ToGuid() );
			if( definition != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "updated shared custom property {0} value from {1} to {2}", definition.Name, valueUpdated.OldValue, valueUpdated.NewValue ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Starts from a property instance guid. That guid finds both the owning item and, inside
		/// it, the instance itself.
		/// </summary>
		private MapNotificationTextResult MapCustomItemPropertyInstanceValueUpdated( IWorkspaceEvent evnt )
		{
			var valueUpdated = (CustomItemPropertyInstanceValueUpdatedWorkspaceEvent)evnt;
			// The item is resolved through the property instance guid, not an item guid.
			var item = mCataloguedItemsContainer.GetItemByPropertyInstanceGuid( valueUpdated.Guid.ToGuid() );
			if( item != null )
			{
				// Searches the item's own custom properties for the instance with the same guid.
				// An item without it gives an empty result.
				var property = item.CustomProperties.FirstOrDefault( i => i.Guid == valueUpdated.Guid.ToGuid() );
				if( property != null )
				{
					// The instance object itself is formatted as the third argument, so the value
					// text comes from its string conversion.
					return MapNotificationTextResult.WithText( string.Format( "updated {0} custom property {1} to {2}", item.FileName, property.Definition.Name, property ) );
				}
			}

			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Needs both the item owning the instance and the newly chosen shared value. The shared
		/// value is resolved by NewValueGuid in the definitions container.
		/// </summary>
		private MapNotificationTextResult MapCustomItemPropertyInstanceSharedValueUpdated( IWorkspaceEvent evnt )
		{
			var valueUpdated = (CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByPropertyInstanceGuid( valueUpdated.Guid.ToGuid() );
			// The definition name shown in the text is reached through the shared value's
			// Definition, not looked up separately.
			var sharedValue = mCustomPropertyDefinitionsContainer.GetValueByGuid( valueUpdated.NewValueGuid.ToGuid() );
			if( item != null && sharedValue != null )
			{
				return MapNotificationTextResult.WithText( string.Format( "updated {0} custom property {1} to {2}", item.FileName, sharedValue.Definition.Name, sharedValue ) );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Item-level feedback events identify the item by ItemGuid. The event's User replaces the
		/// caller's user name.
		/// </summary>
		private MapNotificationTextResult MapItemFeedbackCommentStatusChangedEvent( IWorkspaceEvent evnt )
		{
			var statusChangedEvnt = (ItemFeedbackCommentStatusChangedWorkspaceEvent)evnt;
			// An item that no longer resolves suppresses the notification.
			var item = mCataloguedItemsContainer.GetItemByGuid( statusChangedEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "changed comment status in Feedback on {0}", item.FileName ), statusChangedEvnt.User.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemFeedackCommentAddedWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var commentEvnt = (ItemFeedbackCommentAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( commentEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "commented in Feedback on {0}", item.FileName ), commentEvnt.Author.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemFeedackCommentReplyAddedWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var replyEvnt = (ItemFeedbackCommentReplyAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByGuid( replyEvnt.ItemGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "replied on a comment in Feedback on {0}", item.FileName ), replyEvnt.Author.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		/// <summary>
		/// Version-level feedback events carry a VersionGuid, so the owning item is found through
		/// GetItemByVersionGuid. The wording is the same as for item-level feedback.
		/// </summary>
		private MapNotificationTextResult MapItemVersionFeedbackCommentStatusChangedEvent( IWorkspaceEvent evnt )
		{
			var statusChangedEvnt = (ItemVersionFeedbackCommentStatusChangedWorkspaceEvent)evnt;
			// The version guid is passed as-is, without a ToGuid conversion.
			var item = mCataloguedItemsContainer.GetItemByVersionGuid( statusChangedEvnt.VersionGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "changed comment status in Feedback on {0}", item.FileName ), statusChangedEvnt.User.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemVersionFeedackCommentAddedWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var commentEvnt = (ItemVersionFeedbackCommentAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByVersionGuid( commentEvnt.VersionGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "commented in Feedback on {0}", item.FileName ), commentEvnt.Author.Name );
			}
			return MapNotificationTextResult.Empty();
		}

		private MapNotificationTextResult MapItemVersionFeedackCommentReplyAddedWorkspaceEvent( IWorkspaceEvent evnt )
		{
			var replyEvnt = (ItemVersionFeedbackCommentReplyAddedWorkspaceEvent)evnt;
			var item = mCataloguedItemsContainer.GetItemByVersionGuid( replyEvnt.VersionGuid );
			if( item != null )
			{
				return MapNotificationTextResult.WithTextAndUser( string.Format( "replied on a comment in Feedback on {0}", item.FileName ), replyEvnt.Author.Name );
			}
			return MapNotificationTextResult.Empty();
		}

        /// <summary>
        /// Resolves tag guids to tags for the category mappers.
        /// </summary>
        private readonly ITagsTree mTagsTree;
		private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
		private readonly ICustomPropertyDefinitionsContainer mCustomPropertyDefinitionsContainer;
    	/// <summary>
    	/// Built once in the constructor and only read afterwards. Its keys decide both CanBuild
    	/// and which mapper TryBuildNotificationText runs.
    	/// </summary>
    	private readonly ImmutableDictionary<Type, Func<IWorkspaceEvent, MapNotificationTextResult>> mMappers;
        #endregion
    }
}
