/*
 * Describes one preview image of an item: its GUID, its original file path (stored encoded), an
 * optional local file name, its pixel size, its position Index and its owning ItemEntity.
 * ItemEntity sets the owner link, and PreviewEntitiesSequence sets Index. The path methods rebuild
 * FilePath values from the encoded path.
 */
using Connecter.Model.BusinessObjects;
using System;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	/// <summary>
	/// This represents a preview image for a custom image preview.
	/// </summary>
	public class PreviewEntity : IIndexable
	{
		Guid mGuid;
		string mStringGuid;

		public long ID { get; private set; }

		public Guid Guid {
			get {
				return mGuid;
			}
			// Guid and StringGuid set each other, and the equality checks end the chain after one
			// round trip. For example, setting Guid to X sets StringGuid to X's string, whose
			// setter converts it back to X and stops.
			private set {
				if ( mGuid == value )
					return;

				mGuid = value;
				StringGuid = mGuid.ToString ();
			}
		}

		public string StringGuid {
			get {
				return mStringGuid;
			}
			private set {
				if ( String.Equals (mStringGuid, value) )
					return;

				mStringGuid = value;
				Guid = mStringGuid.ToGuid ();
			}
		}

		public string LocalFileNameEnc { get; set; }

		public string OriginalFileName { get; private set; }

		public string OriginalFullPathEnc { get; private set; }

		public int Index { get; set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		public ItemEntity Item { get; private set; }

		private PreviewEntity ()
		{
			Guid = GuidGenerator.NewGuid ();
		}

		/// <summary>
		/// Index -1 marks a preview with no position yet, and FixupIndices gives it one without
		/// reporting a position change. The empty local file name makes IsImageStoredInWorkspace
		/// false.
		/// </summary>
		public PreviewEntity (Guid guid, FilePath previewPath, int width, int height) : this (guid, previewPath, String.Empty, width, height, -1)
		{
		}

		public PreviewEntity (Guid guid, FilePath previewPath, string localFilenameEnc, int width, int height, int index)
		{
			Guid = guid;

			LocalFileNameEnc = localFilenameEnc;
			OriginalFileName = previewPath.FileName.Value;
			OriginalFullPathEnc = previewPath.FullPathEnc;
			Width = width;
			Height = height;
			Index = index;
		}

		public void AssignToItem (ItemEntity item)
		{
			Item = item;
		}

		public void UnassignFromItem ()
		{
			Item = null;
		}

		public PreviewEntity Clone ()
		{
			// The copy gets a new GUID, keeps the size, index and local file name, and is not
			// assigned to any item.
			return new PreviewEntity (GuidGenerator.NewGuid(), GetFilePath(), LocalFileNameEnc, Width, Height, Index);
		}

		/// <summary>
		/// Returns the encoded original path, not a decoded one.
		/// </summary>
		public string GetFullPath ()
		{
			return OriginalFullPathEnc;
		}

		public FilePath GetFilePath ()
		{
			return FilePath.FromEncodedPath (OriginalFullPathEnc);
		}

		public bool IsImageStoredInWorkspace ()
		{
			return !String.IsNullOrEmpty (LocalFileNameEnc);
		}

		public void ChangeOriginalPath (FilePath filePath)
		{
			OriginalFileName = filePath.FileName.Value;
			OriginalFullPathEnc = filePath.FullPathEnc;
		}

		public void ChangeDirectoryPath (DirectoryPath directoryPath)
		{
			ChangeOriginalPath (directoryPath.GetFilePath (OriginalFileName));
		}

		public void ReplaceDirectoryPath (DirectoryPath directoryPath, DirectoryPath with)
		{
			var originalPath = GetFilePath ();
			var newPath = originalPath.ReplaceDirectory (directoryPath, with);
			ChangeOriginalPath (newPath);
		}
	}
}
