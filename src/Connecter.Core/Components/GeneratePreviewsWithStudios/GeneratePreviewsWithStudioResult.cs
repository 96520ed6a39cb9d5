/*
 * Packages the outcome of generating previews through an external service, with its state chosen
 * by one of three factories: ServiceNotAvailable, Failed or Successful. Each factory fixes the
 * status and fills in the matching error, paths and warnings. The properties are set once in the
 * constructor, and callers branch on IsSuccessful or Status. The result can be turned into the
 * item-level result type, whose status is translated by the extension class below. That
 * translation throws on any status it has no case for.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Common;
using Connecter.IO;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Outcome of generating previews through an external service. PreviewPaths and Warnings are
    /// empty on every non-successful path. Error is null only on success.
    /// </summary>
    public class GeneratePreviewsWithStudioResult
    {
        /// <summary>
        /// The service name is passed as the argument for both {0} placeholders in the message. For
        /// example, ServiceNotAvailable("X") yields status ServiceNotAvailable, HasFailed true and
        /// empty paths and warnings.
        /// </summary>
        public static GeneratePreviewsWithStudioResult ServiceNotAvailable(string serviceName)
        {
            return new GeneratePreviewsWithStudioResult
                (
                    previewPaths: Enumerable.Empty<FilePath>(),
                    error: ActionError.Create("To setup {0} dedicated instance go to Integrations > Dedicated {0}", serviceName),
                    warnings: Enumerable.Empty<string>(),
                    status: GeneratePreviewsWithStudioStatus.ServiceNotAvailable
                );
        }

        /// <summary>
        /// Wraps a plain message in an ActionError so both Failed overloads produce the same shape
        /// of result.
        /// </summary>
        public static GeneratePreviewsWithStudioResult Failed(string errorMessage) => Failed(new ActionError(errorMessage));

        public static GeneratePreviewsWithStudioResult Failed(ActionError error)
        {
            return new GeneratePreviewsWithStudioResult
                (
                    previewPaths: Enumerable.Empty<FilePath>(),
                    error: error,
                    warnings: Enumerable.Empty<string>(),
                    status: GeneratePreviewsWithStudioStatus.Failed
                );
        }

        /// <summary>
        /// The sequences are stored as given, so the caller decides whether they are materialised.
        /// Error is left null because IsSuccessful depends on Status, not on the error.
        /// </summary>
        public static GeneratePreviewsWithStudioResult Successful(IEnumerable<FilePath> previewPaths, IEnumerable<string> warnings)
        {
            return new GeneratePreviewsWithStudioResult
                (
                    previewPaths: previewPaths,
                    error: null,
                    warnings: warnings,
                    status: GeneratePreviewsWithStudioStatus.Successful
                );
        }

        /// <summary>
        /// ServiceNotAvailable and None both count as failed, not only Failed.
        /// </summary>
        public bool HasFailed => !IsSuccessful;
        /// <summary>
        /// Only the Successful status counts, so a result built with None through the public
        /// constructor is neither successful nor a named failure.
        /// </summary>
        public bool IsSuccessful => Status == GeneratePreviewsWithStudioStatus.Successful;

        public IEnumerable<FilePath> PreviewPaths { get; private set; }
        public ActionError Error { get; private set; }
        public IEnumerable<string> Warnings { get; private set; }
        public GeneratePreviewsWithStudioStatus Status { get; private set; }

        /// <summary>
        /// None is reachable only through this constructor, since no factory here uses it. Nothing
        /// checks that the status agrees with the error or the paths.
        /// </summary>
        public GeneratePreviewsWithStudioResult(IEnumerable<FilePath> previewPaths, ActionError error, IEnumerable<string> warnings, GeneratePreviewsWithStudioStatus status)
        {
            PreviewPaths = previewPaths;
            Error = error;
            Status = status;
            Warnings = warnings;
        }

        /// <summary>
        /// Passes the same paths, error and warnings across and converts only the status. The
        /// conversion throws NotSupportedException for an unmapped status.
        /// </summary>
        public GenerateItemPreviewsWithStudioResult ToGenerateItemPreviewsWithStudioResult()
        {
            return new GenerateItemPreviewsWithStudioResult(PreviewPaths, Error, Warnings, Status.ToGenerateItemPreviewsWithStudioStatus());
        }
    }

    public static class GeneratePreviewsWithStudioStatusExtensions
    {
        /// <summary>
        /// Maps each status one-to-one onto the item-level status enum. Any value added to the
        /// source enum without a case here throws at runtime instead of being silently mapped.
        /// </summary>
        public static GenerateItemPreviewsWithStudioStatus ToGenerateItemPreviewsWithStudioStatus(this GeneratePreviewsWithStudioStatus status)
        {
            // Each case returns the item-level member of the same name. For example,
            // ServiceNotAvailable maps to
            // GenerateItemPreviewsWithStudioStatus.ServiceNotAvailable.
            switch (status)
            {
                case GeneratePreviewsWithStudioStatus.None:
                    {
                        return GenerateItemPreviewsWithStudioStatus.None;
                    }
                case GeneratePreviewsWithStudioStatus.Failed:
                    {
                        return GenerateItemPreviewsWithStudioStatus.Failed;
                    }
                case GeneratePreviewsWithStudioStatus.Successful:
                    {
                        return GenerateItemPreviewsWithStudioStatus.Successful;
                    }
                case GeneratePreviewsWithStudioStatus.ServiceNotAvailable:
                    {
                        return GenerateItemPreviewsWithStudioStatus.ServiceNotAvailable;
                    }
                // Reached by a value cast from an integer outside the declared members, or by a
                // member without a case above.
                default:
                    throw new NotSupportedException("GeneratePreviewsWithStudioStatus type not supported");
            }
        }
    }
}
