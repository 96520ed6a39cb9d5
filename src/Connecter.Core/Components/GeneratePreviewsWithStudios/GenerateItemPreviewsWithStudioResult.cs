/*
 * Describes the outcome of rendering previews for an item with a studio: the generated preview
 * paths, any warnings, an error and a status. Fixed failure cases are shared static instances, and
 * other outcomes come from factory methods. Every failure carries empty path and warning
 * collections, so callers can enumerate them without null checks. Success is judged from Status
 * alone.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System.Collections.Generic;
    using System.Linq;

    using Connecter;
    using Connecter.IO;

    public class GenerateItemPreviewsWithStudioResult : ICommonResult {

        /// <summary>
        /// Shared instances that are reused; all setters are private, so their state cannot change
        /// after creation.
        /// </summary>
        public static readonly GenerateItemPreviewsWithStudioResult StudiosDirectoryNotSet =
            new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), new ActionError("Studios library directory is not set!"),
                                                     Enumerable.Empty<string>(), GenerateItemPreviewsWithStudioStatus.StudiosDirectoryNotSet);

        public static readonly GenerateItemPreviewsWithStudioResult StudiosDirectoryMissingFromFS =
            new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), new ActionError("Preview studios folder is missing or not accessible!\nClick on the \"SETTINGS\" button to manage."),
                                                     Enumerable.Empty<string>(), GenerateItemPreviewsWithStudioStatus.StudiosDirectoryMissingFromFS);

        public static readonly GenerateItemPreviewsWithStudioResult FileContentNotAvailableOnDisk =
            new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), new ActionError("The content of the asset is not available on disk"),
                                                     Enumerable.Empty<string>(), GenerateItemPreviewsWithStudioStatus.FileContentNotAvailableOnDisk);

        /// <summary>
        /// serviceName fills both {0} placeholders in the message.
        /// </summary>
        public static GenerateItemPreviewsWithStudioResult ServiceNotAvailable(string serviceName) {
            return new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), ActionError.Create("To setup {0} dedicated instance go to Integrations > Dedicated {0}", serviceName),
                                                            Enumerable.Empty<string>(), GenerateItemPreviewsWithStudioStatus.ServiceNotAvailable);
        }

        public static GenerateItemPreviewsWithStudioResult Failed(string errorMessage) {
            return Failed(new ActionError(errorMessage));
        }

        public static GenerateItemPreviewsWithStudioResult Failed(ActionError error) {
            return new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), error,
                                                            Enumerable.Empty<string>(), GenerateItemPreviewsWithStudioStatus.Failed);
        }

        /// <summary>
        /// Lets the caller pick the status; IsSuccessful follows that status, not whether an error
        /// is present.
        /// </summary>
        public static GenerateItemPreviewsWithStudioResult FailedWithStatus(string errorMessage, GenerateItemPreviewsWithStudioStatus status) {
            return new GenerateItemPreviewsWithStudioResult(Enumerable.Empty<FilePath>(), new ActionError(errorMessage),
                                                 Enumerable.Empty<string>(), status);
        }

        /// <summary>
        /// Error stays null on success, and the given paths and warnings are stored as passed by
        /// the constructor, without a copy.
        /// </summary>
        public static GenerateItemPreviewsWithStudioResult Successful(IEnumerable<FilePath> previewPaths, IEnumerable<string> warnings) {
            return new GenerateItemPreviewsWithStudioResult(previewPaths, null,
                                                            warnings, GenerateItemPreviewsWithStudioStatus.Successful);
        }

        public bool HasFailed => !this.IsSuccessful;

        public bool IsSuccessful => this.Status == GenerateItemPreviewsWithStudioStatus.Successful;

        public IEnumerable<FilePath> PreviewPaths { get; private set; }

        public ActionError Error { get; private set; }

        public GenerateItemPreviewsWithStudioStatus Status { get; private set; }

        public IEnumerable<string> Warnings { get; private set; }

        /// <summary>
        /// This result has no cancelled state, so the explicit interface member always reports
        /// false.
        /// </summary>
        bool ICommonResult.IsCancelled => false;

        public GenerateItemPreviewsWithStudioResult(IEnumerable<FilePath> previewPaths, ActionError error, IEnumerable<string> warnings, GenerateItemPreviewsWithStudioStatus status) {
            this.PreviewPaths = previewPaths;
            this.Error = error;
            this.Status = status;
            this.Warnings = warnings;
        }

    }

}
