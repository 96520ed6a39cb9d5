/*
 * Produces a full-size preview by handing the stream to the first preview reader that accepts its
 * format. That reader's answer decides the outcome: no later reader is tried if it lacks full-size
 * support or returns no bitmap. ExecuteAsync maps missing-file and access exceptions to result
 * values, and other exceptions propagate.
 */
using System.Diagnostics.CodeAnalysis;
using Connecter.IO;

namespace Connecter.Model.PreviewsGeneration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;

	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
    internal class GenerateImageFullSizePreviewAction
    {
		/// <summary>
		/// Enumeration order is priority order, since only the first matching reader is used.
		/// </summary>
		private readonly IEnumerable<IImageFilePreviewReader> mPreviewReaders;
		private readonly GenerateImageFullSizePreviewActionParams mParams;

		public GenerateImageFullSizePreviewAction(IEnumerable<IImageFilePreviewReader> previewReaders, GenerateImageFullSizePreviewActionParams prms)
		{
			mPreviewReaders = previewReaders;
			mParams = prms;
		}

		public async Task<GeneratePreviewResult> ExecuteAsync()
		{
			// A missing file or directory becomes ImageMissing, and either access exception
			// becomes ImageNotAccessible.
			try
			{
				return await ReadImageAsync().ConfigureAwait(false);
			}
			catch (FileNotFoundException)
			{
				return GeneratePreviewResult.ImageMissing;
			}
			catch (DirectoryNotFoundException)
			{
				return GeneratePreviewResult.ImageMissing;
			}
			catch (UnauthorizedAccessException)
			{
				return GeneratePreviewResult.ImageNotAccessible;
			}
			catch (System.AccessViolationException)
			{
				return GeneratePreviewResult.ImageNotAccessible;
			}
		}

		[SuppressMessage(
			  "Microsoft.Design",
			  "CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "Reviewed. Suppression is OK here, as we need to log the error from failing to read the stream.")]
		private async Task<GeneratePreviewResult> ReadImageAsync()
		{
			using (var enumerator = mPreviewReaders.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var current = enumerator.Current;
					if (!current.CanReadImage(mParams.Format))
					{
						continue;
					}

					// A matching reader without full-size support ends the search instead of
					// letting another reader try.
					if (!current.SupportsFullSizePreview)
					{
						return GeneratePreviewResult.PreviewSizeNotSupported;
					}

					var currentBitmapSource = await ReadImageAsync(current).ConfigureAwait(false);
					// A null bitmap from the chosen reader is reported as not readable.
					if (currentBitmapSource == null)
					{
						return GeneratePreviewResult.ImageNotReadable;
					}

					return GeneratePreviewResult.Successful(currentBitmapSource);
				}
			}

			// Reached only when no reader accepts the format, including when the sequence of
			// readers is empty.
			return GeneratePreviewResult.ImageNotSupported;
		}

		private async Task<BitmapSource> ReadImageAsync(IImageFilePreviewReader previewReader)
		{
			// Replaces a Default transparency setting with a transparent background before the
			// reader sees the options.
			var processed = OptionsProcessor.ProcessForImageReaders(mParams.Options);
			return await previewReader.ReadImageFullSizePreviewAsync(mParams.Stream, mParams.Format, processed, mParams.Cancellation).ConfigureAwait(false);
		}
	}
}
