/*
 * Collects the parameters whose values change while it is subscribed to the set's
 * ParamValueChanged event, then on ApplyChangesAsync turns them into version-control calls. New
 * comment text and selected statuses go out together in one status update. Edited existing
 * comments are then saved one by one. The constructor subscribes and Dispose unsubscribes, so an
 * instance must be disposed to detach from the parameter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Connecter.UI.Items
{
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    internal class WorkflowsParameterUpdater : IDisposable
    {
        readonly IWorkflowsContainer mWorkflowsContainer;
        readonly IVersionControlSystem mVersionControlSystem;
        readonly IBaseItem mItem;
        readonly IVersionDetails mVersion;
        readonly ParameterSet mParameterSet;
        readonly IReadOnlyDictionary<Guid, IComment> mComments;
        /// <summary>
        /// A set, so a parameter edited several times is recorded once. Its current value is read
        /// from the parameter set at apply time, not from the event.
        /// </summary>
        readonly HashSet<ParameterDescriptor> mChangedParameters = new HashSet<ParameterDescriptor>();
        public WorkflowsParameterUpdater(IWorkflowsContainer workflowsContainer
            , IVersionControlSystem versionControlSystem
            , IBaseItem item
            , IVersionDetails version
            , ParameterSet parameterSet
            , IReadOnlyDictionary<Guid, IComment> comments)
        {
            this.mWorkflowsContainer = workflowsContainer;
            this.mVersionControlSystem = versionControlSystem;
            this.mItem = item;
            this.mVersion = version;
            this.mParameterSet = parameterSet;
            this.mComments = comments;
            this.mParameterSet.ParamValueChanged += this.OnParameterSetParamValueChangedEventHandler;
        }
        public Task ApplyChangesAsync()
        {
            return UpdateChangedParametersAsync();
        }
        async Task UpdateChangedParametersAsync()
        {
            // Stays null when no new-comment parameter changed. If several did, the one enumerated
            // last wins.
            string commentsStr = null;
            List<ParameterDescriptor> updatedComments = new List<ParameterDescriptor>();
            List<Status> statuses = new List<Status>();
            foreach (ParameterDescriptor parameterDescriptor in this.mChangedParameters)
            {
                if (ParameterService.IsNewComment(parameterDescriptor))
                {
                    commentsStr = this.mParameterSet.GetValue<string>(parameterDescriptor);
                    continue;
                }
                if (ParameterService.IsUpdateComment(parameterDescriptor))
                {
                    updatedComments.Add(parameterDescriptor);
                    continue;
                }
                // Any changed parameter that is neither a new nor an updated comment is read as a
                // status choice. Enum values with no matching status are skipped.
                StatusEnumValue enumVal = this.mParameterSet.GetValue<StatusEnumValue>(parameterDescriptor);
                Status status = this.mWorkflowsContainer.TryGetForEnum(enumVal);
                if (status != null)
                    statuses.Add(status);
            }
            // For example, if only an existing comment was edited, commentsStr is null and
            // statuses is empty, so this call is skipped and only the comment update below runs.
            // An empty but non-null comment string still triggers it.
            if (commentsStr != null || statuses.Any())
            {
                await this.mVersionControlSystem.UpdateStatusesAsync(this.mItem, this.mVersion, statuses, commentsStr)
                    .ConfigureAwait(false);
            }

            if (!updatedComments.Any())
                return;
            await UpdateCommentsAsync(updatedComments)
                .ConfigureAwait(false);
        }
        async Task UpdateCommentsAsync(IEnumerable<ParameterDescriptor> updatedComments)
        {
            foreach (ParameterDescriptor parameterDescriptor in updatedComments)
            {
                string updatedText = this.mParameterSet.GetValue<string>(parameterDescriptor);
                // Edited comments whose text is empty are skipped rather than saved as blank.
                if (!updatedText.IsNotEmpty())
                    continue;
                Guid guid = ParameterService.GetCommentGuid(parameterDescriptor);
                IComment comment = null;
                // Parameters whose Guid has no entry in the supplied comments dictionary are
                // ignored.
                if (!this.mComments.TryGetValue(guid, out comment))
                    continue;
                // Each update is awaited before the next starts, so comments are saved one at a
                // time in enumeration order.
                await this.mVersionControlSystem.UpdateCommentAsync(comment, this.mParameterSet.GetValue<string>(parameterDescriptor))
                    .ConfigureAwait(false);
            }
        }
        void OnParameterSetParamValueChangedEventHandler(object sender, ParamValueChangedEventArgs e)
        {
            this.mChangedParameters.Add(e.ParamDescriptor);
        }
        public void Dispose()
        {
            // Removing the handler stops the parameter set from holding a reference to this
            // updater and recording further changes.
            this.mParameterSet.ParamValueChanged -= this.OnParameterSetParamValueChangedEventHandler;
            GC.SuppressFinalize(this);
        }
    }
}
