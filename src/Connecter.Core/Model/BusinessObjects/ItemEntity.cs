/*
 * Domain entity for a catalogued file, holding its plain and encoded path, a generated string
 * GUID, description, rating, tags and previews. Each mutator changes state and then records a
 * workspace event through AddEvent, carrying the item's GUID and path plus old and new values.
 * Preview order lives in each PreviewEntity.Index, not in the order of the Previews list. Every
 * preview operation wraps the list in a PreviewEntitiesSequence, which rewrites the indices and
 * reports which already positioned previews moved. FixupTags keeps each tag's TaggedItems in step
 * with Tags.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Connecter.IO;
using Connecter.Teamwork.Items;
using System.Linq;
using IOPath = System.IO.Path;

namespace Connecter.Model.BusinessObjects
{
	public class ItemEntity : WorkspaceEntityBase
	{
		public long ID { get; private set; }

		public string Guid { get; private set; }

		public string FullPath { get; private set; }

		public string FullPathEnc { get; private set; }

		public string Description { get; private set; }

		public IList<TagEntity> Tags { get; private set; }

		public IList<PreviewEntity> Previews { get; private set; }

		public ItemRating Rating { get; private set; }

		/// <summary>
		/// Shared by the public constructor. Tags is a FixupCollection whose change events are
		/// mirrored into each tag, while Previews is a plain list with no such hook.
		/// </summary>
		private ItemEntity ()
		{
			var tags = new FixupCollection<TagEntity> ();
			tags.CollectionChanged += FixupTags;
			Tags = tags;

			Previews = new List<PreviewEntity> ();
		}
		
		public ItemEntity (FilePath filePath, string description, ItemRating rating)
			: this ()
		{
			FullPath = filePath.FullPath;
			FullPathEnc = filePath.FullPathEnc;
			Guid = GuidGenerator.NewStringGuid (false);
			Description = description;
			Rating = rating;
		}

		public void ChangePath (FilePath newPath)
		{
			var oldFullPath = FullPath;

			FullPath = newPath.FullPath;
			FullPathEnc = newPath.FullPathEnc;

			// Raised on every call, even when the path is unchanged. The old path is passed both
			// as the item key and as the old value.
			AddEvent (new ItemChangedWorkspaceEvent (Guid, oldFullPath, "FullPath", FullPath, oldFullPath));
		}

		public void ChangeDescription (string newDescription)
		{
			// String.Equals compares ordinally, so only an exact match skips the update and its
			// event.
			if (String.Equals (Description, newDescription) ) {
				return;
			}

			var oldDescription = Description;

			Description = newDescription;

			AddEvent (new ItemChangedWorkspaceEvent (Guid, FullPath, "Description", Description, oldDescription));
		}

		public void ChangeRating (ItemRating rating)
		{
			if (Rating == rating)
				return;

			var oldRating = Rating;

			Rating = rating;

			AddEvent (new ItemRatingChangedWorkspaceEvent (FullPath, Guid, oldRating, Rating));
		}

		public void ReplaceDirectoryPath (DirectoryPath directoryPath, DirectoryPath newDirectoryPath)
		{
			// Cuts the old directory prefix off the plain path and puts the remainder under the
			// new directory. Example: prefix C:\a and path C:\a\b\m.stl with new directory D:\x
			// give D:\x\b\m.stl. Assumes the path really starts with directoryPath.
			string newDirectoryPart = FullPath.Substring (directoryPath.FullPath.Length).Trim (IOPath.DirectorySeparatorChar);
			var newPath = FilePath.Create (IOPath.Combine (newDirectoryPath.FullPath, newDirectoryPart));

			ChangePath (newPath);
		}
	
		public void AddPreview (PreviewEntity preview, CustomPreviewInsertPosition position)
		{
			AddPreviews (new [] { preview }, position);
		}

		public void AddPreviews (IEnumerable<PreviewEntity> newPreviews, CustomPreviewInsertPosition position)
		{
			var previews = new PreviewEntitiesSequence (Previews);
			// The sequence orders a copy of Previews by Index, inserts the new previews and
			// renumbers them all. Example: with existing A(0) and B(1), a new N(-1) inserted First
			// gives N 0, A 1 and B 2. Changes are reported only for A and B, because FixupIndices
			// skips old indices below zero.
			var positionChanges = previews.AddPreviews (newPreviews, position);

			foreach ( var preview in newPreviews ) {
				Previews.Add (preview);
				preview.AssignToItem (this);
			}

			AddEvent (new ItemPreviewsAddedWorkspaceEvent (Guid, FullPath, newPreviews
				.Select (p => new NewPreviewInfo (p.Guid, p.GetFullPath ())).ToArray ()));

			// The ordering event is raised only for inserts at the front; any index fixes that
			// come from appending are not reported.
			if ( position == CustomPreviewInsertPosition.First && positionChanges.Any () )
				AddEvent (new ItemPreviewsOrderingChangedWorkspaceEvent (Guid, FullPath, positionChanges.Select (c => new PreviewPositionChange (c.Preview.ID, c.Preview.Guid, c.OldPosition, c.Preview.Index)).ToArray ()));
		}

		public IEnumerable<PreviewEntity> RemovePreviewWithIDs (IEnumerable<long> previewIDs)
		{
			var previews = new PreviewEntitiesSequence (Previews);
			var entitiesToRemove = Previews.Where (e => previewIDs.Contains (e.ID)).ToArray ();
			// With no matching ID nothing changes and no event is raised. Otherwise the remaining
			// previews are renumbered: removing B from A(0), B(1), C(2) moves C from 2 to 1, and
			// that move goes into the ordering event.
			if ( entitiesToRemove.Any () ) {
				var positionChanges = previews.RemovePreviews (entitiesToRemove);

				foreach ( var preview in entitiesToRemove ) {
					Previews.Remove (preview);
					preview.UnassignFromItem ();
				}

				AddEvent (new ItemPreviewsRemovedWorkspaceEvent (Guid, FullPath, entitiesToRemove
				.Select (p => new PreviewInfo (p.ID, p.Guid, p.GetFullPath ())).ToArray ()));

				if ( positionChanges.Any () )
					AddEvent (new ItemPreviewsOrderingChangedWorkspaceEvent (Guid, FullPath, positionChanges.Select (c => new PreviewPositionChange (c.Preview.ID, c.Preview.Guid, c.OldPosition, c.Preview.Index)).ToArray ()));

				return entitiesToRemove;
			}

			return Enumerable.Empty<PreviewEntity> ();
		}

		/// <summary>
		/// Returns true only when some preview's index changed, and only then raises the ordering
		/// event. The Previews list itself is not reordered.
		/// </summary>
		public bool ChangePreviewPosition (PreviewEntity preview, int newPosition)
		{
			var previews = new PreviewEntitiesSequence (Previews);
			var neighborsChanges = previews.ChangePreviewPosition (preview, newPosition);
			if ( neighborsChanges.Any () ) {
				AddEvent (new ItemPreviewsOrderingChangedWorkspaceEvent (Guid, FullPath, neighborsChanges.Select (c => new PreviewPositionChange (c.Preview.ID, c.Preview.Guid, c.OldPosition, c.Preview.Index)).ToArray ()));
				return true;
			}
			return false;
		}

		public void UntagFromAllTags ()
		{
			// Iterates over a snapshot so that Tags can change during UntagItem without breaking
			// the loop.
			var tags = this.Tags.ToArray ();
			
			foreach ( var tag in tags ) {
				tag.UntagItem (this);
			}
		}

		public string GetFileName ()
		{
			return IOPath.GetFileName (FullPath);
		}

		public string GetDirectoryFullPath ()
		{
			return IOPath.GetDirectoryName (FullPath);
		}

		public DirectoryPath GetDirectoryPath ()
		{
			return IOPath.GetDirectoryName (FullPath).ToDirectoryPath ();
		}

		public string GetDirectoryFullPathEnc ()
		{
			return FileSystemPathEncoder.EncodeDirectoryPath (GetDirectoryFullPath ());
		}

		public FilePath GetFilePath ()
		{
			return FilePath.Create (FullPath);
		}

		public ItemEntity Clone ()
		{
			return Clone (FullPath);
		}

		public ItemEntity Clone (string fullPath)
		{
			return Clone (FilePath.Create  (fullPath));
		}

		/// <summary>
		/// Every Clone gets a new GUID and copies only the description and rating. Tags, previews
		/// and ID are not carried over.
		/// </summary>
		public ItemEntity Clone (FilePath newFilePath)
		{
			return new ItemEntity (newFilePath, Description, Rating);
		}

		/// <summary>
		/// A null or empty GUID string maps to Guid.Empty. Any other value must parse, or
		/// Guid.Parse throws FormatException.
		/// </summary>
		public Guid GetGuid ()
		{
			if ( Guid.IsNullOrEmpty () )
				return System.Guid.Empty;

			return System.Guid.Parse (Guid);
		}

		/// <summary>
		/// Tags added to Tags gain this item in their TaggedItems, and removed tags lose it. The
		/// Contains checks stop duplicates when the item is already listed.
		/// </summary>
		void FixupTags (object sender, NotifyCollectionChangedEventArgs e)
		{
			if ( e.NewItems != null ) {
				foreach ( TagEntity tag in e.NewItems ) {
					if ( !tag.TaggedItems.Contains (this) )
						tag.TaggedItems.Add (this);
				}
			}

			if ( e.OldItems != null ) {
				foreach ( TagEntity tag in e.OldItems ) {
					if ( tag.TaggedItems.Contains (this) )
						tag.TaggedItems.Remove (this);
				}
			}
		}
	}

	public static class ItemEntityExtensions
	{
		/// <summary>
		/// Tags item with every tag held by tagsSource, through each tag's TagItem.
		/// </summary>
		public static void TransferTagsFrom (this ItemEntity item, ItemEntity tagsSource)
		{
			foreach ( var tag in tagsSource.Tags )
				tag.TagItem (item);
		}
	}
}
