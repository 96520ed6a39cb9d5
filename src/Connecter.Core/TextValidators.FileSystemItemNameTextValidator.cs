/*
 * Accepts a file-system item name only when FileSystemPathValidator finds no invalid characters in
 * it.
 */
using Connecter.IO;

namespace Connecter
{
	public class FileSystemItemNameTextValidator : ITextValidator
	{
		public static readonly FileSystemItemNameTextValidator Instance = new FileSystemItemNameTextValidator();

		public FileSystemItemNameTextValidator()
		{
		}

		public bool IsValid(string text)
		{
			return !FileSystemPathValidator.HasInvalidCharsInName(text);
		}
	}
}
