/*
 * Pairs a file path with up to two image paths, and answers whether the pair holds enough to be
 * used.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	public class FileWithImagesPair
	{
		//member
		public FilePath FilePath { get; set; }
		public FilePath ImageFilePath1 { get; set; }
		public FilePath ImageFilePath2 { get; set; }
		/// <summary>
		/// True when either image path is set; FilePath is not looked at here.
		/// </summary>
		public bool HasAtLeasOneImage
		{
			get { return ImageFilePath1.IsNotNullOrEmpty() || ImageFilePath2.IsNotNullOrEmpty(); }
		}

		/// <summary>
		/// Empty when the file path is missing or when neither image is set; a file with only
		/// ImageFilePath2 set counts as not empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (FilePath.IsNullOrEmpty())
					return true;

				return ImageFilePath1.IsNullOrEmpty() && ImageFilePath2.IsNullOrEmpty();
			}
		}
		public bool IsNotEmpty
		{
			get { return !IsEmpty; }
		}

		//constructor
		public FileWithImagesPair()
		{
		}

		public FileWithImagesPair(FilePath filePath, FilePath imageFilePath1, FilePath imageFilePath2)
		{
			FilePath = filePath;
			ImageFilePath1 = imageFilePath1;
			ImageFilePath2 = imageFilePath2;
		}

		public override string ToString()
		{
			return $"{FilePath} {ImageFilePath1} {ImageFilePath2}";
		}
	}
}
