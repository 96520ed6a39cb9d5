/*
 * Presents the name, renderer, file format and item type of an item or a file for binding. Each
 * ShowInfo overload first clears name, renderer and format through Reset, then fills in what its
 * source can supply. Items get a renderer from their file format data; file names never do. The
 * item type comes either from the caller or from the item type system. The setters are private, so
 * only these methods and the two factories change the values.
 */
using System;
using System.Windows;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using JetBrains.Annotations;

namespace Connecter.ViewModels.Items
{
	public class ItemInfoViewModel : BaseViewModel
	{
		public static ItemInfoViewModel WithItemName(String name)
		{
			// Sets the field directly, so no change notification is raised; a new instance has no
			// subscribers yet.
			return new ItemInfoViewModel { mItemName = name };
		}

		public static ItemInfoViewModel ForItem([NotNull] IBaseItem item,
			ItemTypeID itemTypeID)
		{
			var result = new ItemInfoViewModel();
			result.ShowInfo(item, itemTypeID);
			return result;
		}

		private String mItemName;

		[UsedImplicitly]
		public String ItemName
		{
			get { return mItemName; }
			private set
			{
				if (String.Equals(mItemName, value)) return;
				mItemName = value;
				OnPropertyChanged(nameof(ItemName));
			}
		}

		private String mRenderer;

		[CanBeNull]
		[UsedImplicitly]
		public String Renderer
		{
			get { return mRenderer; }
			private set
			{
				if (String.Equals(mRenderer, value)) return;
				mRenderer = value;
				OnPropertyChanged(nameof(Renderer));
			}
		}

		private String mFileFormat;

		[CanBeNull]
		[UsedImplicitly]
		public String FileFormat
		{
			get { return mFileFormat; }
			private set
			{
				if (String.Equals(mFileFormat, value)) return;
				mFileFormat = value;
				OnPropertyChanged(nameof(FileFormat));
			}
		}

		private ItemTypeID mItemTypeID;

		[UsedImplicitly]
		public ItemTypeID ItemTypeID
		{
			get { return mItemTypeID; }
			private set
			{
				if (mItemTypeID == value) return;
				mItemTypeID = value;
				OnPropertyChanged(nameof( ItemTypeID ));
			}
		}

		/// <summary>
		/// Leaves ItemTypeID untouched, so ShowInfo(String) keeps the previous type while the other
		/// overloads overwrite it.
		/// </summary>
		public void Reset()
		{
			ItemName = null;
			Renderer = null;
			FileFormat = null;
		}

		public void ShowInfo(String itemName)
		{
			Reset();

			ItemName = itemName;
		}

		public void ShowInfo([NotNull] IBaseItem item, ItemTypeID itemTypeID)
		{
			Reset();

			ItemName = item.FileName.NameWithoutExtension;
			FileFormat = ItemInfoFormatter.GetFileFormat(item);
			SetFileRenderer(item);
			ItemTypeID = itemTypeID;
		}

		public void ShowInfo([NotNull] IO.FilePath filePath, ItemTypeID itemTypeID)
		{
			ShowInfo(filePath.FileName, itemTypeID);
		}

		public void ShowInfo([NotNull] IO.FileName fileName, ItemTypeID itemTypeID)
		{
			Reset();

			ItemName = fileName.NameWithoutExtension;
			FileFormat = ItemInfoFormatter.GetFileFormat(fileName);
			ItemTypeID = itemTypeID;
		}

		public void ShowInfo([NotNull] IItemTypeSystem itemTypeSystem, [NotNull] IBaseItem item)
		{
			Reset();

			ItemName = item.FileName.NameWithoutExtension;
			FileFormat = ItemInfoFormatter.GetFileFormat(item);
			SetFileRenderer(item);
			ItemTypeID = itemTypeSystem.GetItemTypeID(item);
		}

		public void ShowInfo([NotNull] IItemTypeSystem itemTypeSystem, [NotNull] IO.FileName fileName)
		{
			Reset();

			ItemName = fileName.NameWithoutExtension;
			FileFormat = ItemInfoFormatter.GetFileFormat(fileName);
			ItemTypeID = itemTypeSystem.GetItemTypeID(fileName.Extension) ;
		}

		/// <summary>
		/// A context of any other type falls through the switch and leaves every value as it was,
		/// without calling Reset.
		/// </summary>
		public void ShowInfo(IItemTypeSystem itemTypeSystem, CommonToolContext context)
		{
			switch (context.Type)
			{
				case CommonToolContextType.Item:
					ShowInfo(context.Item, itemTypeSystem.GetItemTypeID(context.Item));
					break;

				case CommonToolContextType.File:
					// Goes through the file-name overload, so file contexts never get a renderer.
					ShowInfo(context.FilePath, itemTypeSystem.GetItemTypeID(context.FilePath));
					break;
			}
		}

		/// <summary>
		/// Keeps the renderer cleared by Reset when the item has no file format data or no renderer
		/// entry. Only a found entry sets Renderer, to its name.
		/// </summary>
		private void SetFileRenderer( IBaseItem Item )
		{
			if ( !Item.FileFormatData.IsNullOrEmpty() )
			{
				RendererInfo RendererInfo = null;

				if ( Item.FileFormatData.TryGetPropertyValue( ModelFileFormatDataProperties.Renderer,
					out RendererInfo ) )
				{
					Renderer = RendererInfo.Name;
				}
			}
		}
	}
}
