/*
 * Renders previews of an item placed in a Cinema 4D studio scene by messaging a running Cinema 4D
 * and turning its reply into a result. GenerateAsync builds a GenerateStudioPreviewsMessage and
 * sends it through the shared Cinema 4D message sender, waiting at most the timeout set in the
 * settings. A successful reply yields the preview file paths plus any warnings. A failed reply is
 * passed to PreviewWithStudioRenderingErrorHandler, which builds the error result. Item format
 * support also depends on the internal features flag.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.IO;

namespace Connecter.Components.Integration.Cinema4D {
  [Export(typeof(IItemPreviewWithStudioGenerator))]
  internal class C4DItemPreviewWithStudioGenerator : IItemPreviewWithStudioGenerator {
    private readonly ICinema4DMessageSender mMessageSender;

    public string ApplicationName { get { return "Cinema4D"; } }

    [ImportingConstructor]
    public C4DItemPreviewWithStudioGenerator(ICinema4DMessageSender messageSender) {
      mMessageSender = messageSender;
    }

    public bool SupportsFormat(FileExtension format) {
      // With internal features off, every item format is reported as unsupported, whatever its
      // extension.
      if (!InternalFeaturesState.AreInternalFeaturesEnabled) {
        return false;
      }
      return (format == FileExtensions.C4D || format == FileExtensions.OBJ || format == FileExtensions.FBX);
    }

    public bool SupportsStudio(FileExtension studioFormat) {
      // Only .c4d scenes are accepted as studios, while items may also be .obj or .fbx.
      return studioFormat == FileExtensions.C4D;
    }

    public async Task<GeneratePreviewsWithStudioResult> GenerateAsync(FilePath itemFilePath, FilePath studioFilePath, DirectoryPath previewsDirectoryPath,
        IPreviewWithStudioGenerationSettings settings, CancellationToken cancellation) {
      var message = GenerateStudioPreviewsMessage.Create(itemFilePath, studioFilePath, previewsDirectoryPath, settings);
      var responseResult = await SendMessageAsync(message, settings, cancellation).ConfigureAwait(false);

      if (responseResult.IsSuccessful) {
        // The token is checked again after a successful reply, so a caller that cancelled during
        // the wait gets an OperationCanceledException instead of results.
        cancellation.ThrowIfCancellationRequested();

        var response = responseResult.Response;
        var filePaths = response.Previews.Select(p => p.FilePath).ToArray();
        var warnings = PreviewWithStudioRenderingErrorHandler.GetWarnings(responseResult.Response.Warnings);

        return GeneratePreviewsWithStudioResult.Successful(filePaths, warnings);
      }
      return PreviewWithStudioRenderingErrorHandler.ProcessErrorResponse(ApplicationName, responseResult);
    }

    private async Task<SendIntegrationMessageResult<GenerateStudioPreviewsResponse>> SendMessageAsync(IntegrationMessage message, IPreviewWithStudioGenerationSettings settings,
        CancellationToken cancellation) {
      // The wait time comes from settings.TimeoutInterval, so each generation request can use its
      // own limit.
      return await mMessageSender.SendMessageAsync<GenerateStudioPreviewsResponse>(message, ServiceMode.DontCare, ResponseWaitingOptions.ForTimeout(settings.TimeoutInterval),
          cancellation).ConfigureAwait(false);
    }
  }
}
