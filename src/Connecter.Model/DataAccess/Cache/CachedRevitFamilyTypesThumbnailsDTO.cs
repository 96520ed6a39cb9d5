/*
 * Keeps only the file identity of a RevitCachedFamilyTypesThumbnailsData, because
 * FromThumbnailData does not copy the previews; the caller must supply them to
 * ToFamilyTypesThumbnailsData, which rebuilds the model through WithPreviews.
 */
using System.Collections.Generic;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.DataAccess.Cache
{
	internal class CachedRevitFamilyTypesThumbnailsDTO
	{
		#region Factory
		
		public static CachedRevitFamilyTypesThumbnailsDTO FromThumbnailData(RevitCachedFamilyTypesThumbnailsData data)
		{
			return new CachedRevitFamilyTypesThumbnailsDTO()
			{
				FileIdentity = FileIdentityDTO.FromFileIdentity(data.FileIdentity),
			};
		}

		#endregion
		
		#region Properties

		public FileIdentityDTO FileIdentity { get; set; }
		#endregion

		#region Methods
		
		public RevitCachedFamilyTypesThumbnailsData ToFamilyTypesThumbnailsData(IEnumerable<FamilyPreviewData> previews)
		{
			return RevitCachedFamilyTypesThumbnailsData.WithPreviews(FileIdentity.ToFileIdentity(), previews);
		}
		#endregion
	}
}
