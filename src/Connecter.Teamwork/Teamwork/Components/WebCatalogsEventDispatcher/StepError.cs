/*
 * Collects the errors one named operation hit on one entity, plus a list of occurrences recording
 * each application and UTC time it happened. WhenUploadingItemPreview builds the preview-upload
 * case, keyed by the item's GUID as an "Item" entity. AddOnlyNewErrors merges later errors without
 * duplicating them, and AddOccurence appends a fresh timestamped entry. IsReported is a plain
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class StepError
    {
        public const string UploadingItemPreviewOperationName = "UploadingItemPreview";

        public static StepError WhenUploadingItemPreview(Guid itemGuid, IEnumerable<ErrorInfo> errors)
        {
            var error = new StepError { OperationName = UploadingItemPreviewOperationName, EntityInfo = new EntityInfo("Item", itemGuid.ToString()) };
            error.Errors.AddRange(errors);
            return error;
        }

        public StepError()
        {
            Errors = new List<ErrorInfo>();
            Occurrences = new List<Occurrence>();
        }

        public bool IsReported { get; set; }
        public string OperationName { get; set; }
        public EntityInfo EntityInfo { get; set; }
        public List<ErrorInfo> Errors { get; set; }
        public List<Occurrence> Occurrences { get; set; }

        public void AddOccurence(string applicationGuid)
        {
            Occurrences.Add(Occurrence.NowUtc(applicationGuid));
        }

        public void AddOnlyNewErrors(IEnumerable<ErrorInfo> errors)
        {
            foreach (var error in errors)
            {
                // Duplicates are judged by ErrorInfo.Equals, so unless that type overrides it,
                // only the very same instance counts as already present.
                if (!Errors.Any(e => e.Equals(error))) Errors.Add(error);
            }
        }
    }
}
