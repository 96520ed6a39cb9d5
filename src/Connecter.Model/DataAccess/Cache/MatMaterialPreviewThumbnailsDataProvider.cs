/*
 * Reads, adds and removes material preview thumbnail rows in a separate database whose file path
 * is set at construction. Each method creates its own MaterialPreviewsDatabaseContext over that
 * path and disposes it before returning, so no context is shared between calls. Rows are tied to a
 * material through the encoded mat file path and the material index.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.DataAccess.Cache.Serialization;
using Connecter.IO;

namespace Connecter.DataAccess.Cache
{
	internal class MatMaterialPreviewThumbnailsDataProvider
	{
		#region Fields

		private readonly FilePath mMaterialPreviewsCacheDatabaseFilePath;

		#endregion

		#region Initialization

		public MatMaterialPreviewThumbnailsDataProvider(FilePath materialPreviewsCacheDatabaseFilePath)
		{
			mMaterialPreviewsCacheDatabaseFilePath = materialPreviewsCacheDatabaseFilePath;
 		}

		#endregion

		#region Public Methods

		public IEnumerable<MatMaterialPreviewThumbnail> GetMaterialsPreviewThumbnails(FilePath matFilePath)
		{
			using (var context = new MaterialPreviewsDatabaseContext(mMaterialPreviewsCacheDatabaseFilePath.FullPath))
			{
				return context.GetPreviewThumbnailsForMatFile(matFilePath);				
			}			
		}

		/// <summary>
		/// Each preview thumbnail of each material becomes one row, encoded at VeryHigh quality,
		/// and all rows are saved in one SaveChanges call; rows already stored for the same file
		/// are not removed here.
		/// </summary>
		public void AddMaterialPreviewsThumbnails(CachedMatFileInfo matFileInfo)
		{
			using (var context = new MaterialPreviewsDatabaseContext(mMaterialPreviewsCacheDatabaseFilePath.FullPath))
			{
				foreach (var mi in matFileInfo.Materials)
				{
					foreach (var thumb in mi.PreviewThumbnails)
					{
						var thumbnail = new MatMaterialPreviewThumbnail()
						{
							MaterialIndex = mi.Index,
							MatFileFullPathEnc = mi.MaterialFilePath.FullPathEnc,
							Data = thumb.GetImageData(BitmapSourceSaveQuality.VeryHigh),
						};

						context.Add(thumbnail);
					}
				}

				context.SaveChanges();
			}
		}

		public void DeleteMaterialPreviewsForMatFile(FilePath matFilePath)
		{
			using (var context = new MaterialPreviewsDatabaseContext(mMaterialPreviewsCacheDatabaseFilePath.FullPath))
			{
				var previewThumbnails = context.GetPreviewThumbnailsForMatFile(matFilePath);

				// With no stored thumbnails, nothing is removed and SaveChanges is skipped.
				if (previewThumbnails.Any())
				{
					context.Remove(previewThumbnails);
					context.SaveChanges();
				}
			}
		}

		#endregion
	}
}
