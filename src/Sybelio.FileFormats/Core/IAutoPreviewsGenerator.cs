/*
 * Describes a preview generator: it lists the extensions it handles, receives the shared context
 * through Initialize, and generates previews of a source file into a destination directory,
 * returning a sequence of strings.
 */
using System.Collections.Generic;

namespace Sybelio.FileFormats.Core
{
	public interface IAutoPreviewsGenerator
	{
		IEnumerable<string> SupportedExtensions { get; }
		void Initialize(IApplicationContext context);
		IEnumerable<string> GeneratePreviews(string sourceFileFullPath, string destinationDirectory);
	}
}
