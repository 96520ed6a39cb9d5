/*
 * Holds a file path, a maximum thumbnail size and thumbnail generation flags as one parameter
 * object. The setters are private, so the values are fixed once the constructor has run.
 */
using Connecter.IO;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
	internal class GetFromCacheOrGenerateThubmnailActionParams
	{
		public FilePath FilePath
		{
			get;
			private set;
		}

		public int MaxThumbSize
		{
			get;
			private set;
		}

		public ThumbnailGenerationFlags ThumbnailGenerationFlags
		{
			get;
			private set;
		}

		/// <summary>
		/// No argument is checked, so a null path or a non-positive size is stored as given.
		/// </summary>
		public GetFromCacheOrGenerateThubmnailActionParams(FilePath filePath, int maxThumbSize, ThumbnailGenerationFlags thumbnailGenerationFlags)
		{
			FilePath = filePath;
			MaxThumbSize = maxThumbSize;
			ThumbnailGenerationFlags = thumbnailGenerationFlags;
		}
	}
}
