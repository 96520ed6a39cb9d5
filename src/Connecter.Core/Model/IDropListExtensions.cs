/*
 * Extension helpers that compare each file path's extension with a given FileExtension using the
 * == operator.
 */
using Connecter.IO;
using System.Linq;

namespace Connecter.Model
{
	public static class IDropListExtensions
	{
		public static bool AreAllFilesWithExtension(this IDropList dropList, FileExtension fileExtension)
		{
			// All returns true for a drop list with no file paths.
			return dropList.FilePaths.All(f => f.FileExtension == fileExtension);
		}

		public static FilePath GetFirstFilePathWithExtension(this IDropList dropList, FileExtension fileExtension)
		{
			return dropList.FilePaths.FirstOrDefault(f => f.FileExtension == fileExtension);
		}
	}
}
