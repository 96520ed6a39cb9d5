/*
 * Result types for studio and template actions, all sharing a status from the base class, and that
 * status alone decides IsSuccessful and HasFailed. Each type has a private constructor and is
 * created through its Successful and Failed factories. Failed results hold a null studio or
 * template, or empty collections, so lists can be enumerated without null checks.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios {
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public class StudiosActionResultBase {

        /// <summary>
        /// Any status other than Successful counts as a failure.
        /// </summary>
        public bool IsSuccessful => this.Status == StudiosActionStatus.Successful;

        public bool HasFailed => !this.IsSuccessful;

        /// <summary>
        /// Only derived classes set this, in their constructors.
        /// </summary>
        public StudiosActionStatus Status { get; protected set; }

    }

    public class AddStudioResult : StudiosActionResultBase {

        public static AddStudioResult Successful(IPreviewRenderingStudio studio, IEnumerable<string> warnings) {
            return new AddStudioResult(studio, StudiosActionStatus.Successful, warnings);
        }

        /// <summary>
        /// On failure Studio is null and Warnings is an empty sequence.
        /// </summary>
        public static AddStudioResult Failed(StudiosActionStatus status) {
            return new AddStudioResult(null, status, Enumerable.Empty<string>());
        }

        public IPreviewRenderingStudio Studio { get; private set; }

        public IEnumerable<string> Warnings { get; private set; }

        /// <summary>
        /// Private, so results can only be created through the factories.
        /// </summary>
        private AddStudioResult(IPreviewRenderingStudio studio, StudiosActionStatus status, IEnumerable<string> warnings) {
            this.Studio = studio;
            this.Status = status;
            this.Warnings = warnings;
        }

    }

    public class AddTemplateResult : StudiosActionResultBase {

        public static AddTemplateResult Successful(IRenderWithStudioTemplate template) {
            return new AddTemplateResult(template, StudiosActionStatus.Successful);
        }

        /// <summary>
        /// Template is null on a failed result.
        /// </summary>
        public static AddTemplateResult Failed(StudiosActionStatus status) {
            return new AddTemplateResult(null, status);
        }

        public IRenderWithStudioTemplate Template { get; private set; }

        private AddTemplateResult(IRenderWithStudioTemplate template, StudiosActionStatus status) {
            this.Template = template;
            this.Status = status;
        }

    }

    public class GetLocalStudiosResult : StudiosActionResultBase {

        public static GetLocalStudiosResult Successful(IEnumerable<IPreviewRenderingStudio> studios) {
            return new GetLocalStudiosResult(studios, StudiosActionStatus.Successful);
        }

        /// <summary>
        /// On failure Studios is an empty sequence, never null.
        /// </summary>
        public static GetLocalStudiosResult Failed(StudiosActionStatus status) {
            return new GetLocalStudiosResult(Enumerable.Empty<IPreviewRenderingStudio>(), status);
        }

        public IEnumerable<IPreviewRenderingStudio> Studios { get; private set; }

        private GetLocalStudiosResult(IEnumerable<IPreviewRenderingStudio> studios, StudiosActionStatus status) {
            this.Studios = studios;
            this.Status = status;
        }

    }

    public class GetTemplatesResult : StudiosActionResultBase {

        public static GetTemplatesResult Successful(IEnumerable<IRenderWithStudioTemplate> templates) {
            return new GetTemplatesResult(templates, StudiosActionStatus.Successful);
        }

        /// <summary>
        /// On failure Templates is an empty sequence, never null.
        /// </summary>
        public static GetTemplatesResult Failed(StudiosActionStatus status) {
            return new GetTemplatesResult(Enumerable.Empty<IRenderWithStudioTemplate>(), status);
        }

        public IEnumerable<IRenderWithStudioTemplate> Templates { get; private set; }

        private GetTemplatesResult(IEnumerable<IRenderWithStudioTemplate> templates, StudiosActionStatus status) {
            this.Templates = templates;
            this.Status = status;
        }

    }

}
