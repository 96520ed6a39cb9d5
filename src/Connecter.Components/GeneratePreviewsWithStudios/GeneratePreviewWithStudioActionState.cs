using Connecter.IO;
using Connecter.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// What is kept of a finished GeneratePreviewWithStudioAction: a snapshot of its status,
    /// times and activity, stored as JSON by FinishedActionsStorage and read back from it. It
    /// stands for the action in the lists but does not run again, so it cannot be executed or
    /// cancelled and its status does not change.
    /// </summary>
    internal class GeneratePreviewWithStudioActionState : IGeneratePreviewsAction
    {
        [JsonConstructor]
        public GeneratePreviewWithStudioActionState(Guid guid,
                                                    FilePath itemFilePath,
                                                    string applicationInfo,
                                                    ActionExecutionStatus status,
                                                    string statusMessage,
                                                    DateTime startedAt,
                                                    DateTime finishedAt,
                                                    string activityMessage,
                                                    IReadOnlyList<ProcessActivity> activityHistory,
                                                    DateTime createdAt)
        {
            Guid = guid;
            ItemFilePath = itemFilePath;
            ApplicationInfo = applicationInfo;
            Status = status;
            StatusMessage = statusMessage;
            StartedAt = startedAt;
            FinishedAt = finishedAt;
            ActivityMessage = activityMessage;
            ActivityHistory = activityHistory ?? new ProcessActivity[0];
            CreatedAt = createdAt;
        }

        public Guid Guid { get; private set; }
        public FilePath ItemFilePath { get; private set; }
        public string ApplicationInfo { get; private set; }
        public ActionExecutionStatus Status { get; private set; }
        public string StatusMessage { get; private set; }
        public DateTime StartedAt { get; private set; }
        public DateTime FinishedAt { get; private set; }
        public string ActivityMessage { get; private set; }
        public IReadOnlyList<ProcessActivity> ActivityHistory { get; private set; }
        public DateTime CreatedAt { get; private set; }

        [JsonIgnore]
        public string Description
        {
            get { return GeneratePreviewWithStudioAction.ActionDescription; }
        }

        // The same permissions as the action it stands for.
        [JsonIgnore]
        public IEnumerable<string> Permissions
        {
            get
            {
                return new[]{ ItemPermissions.AddCustomPreviews,
                              ItemPermissions.GenerateCustomPreviews.GeneratePreviews };
            }
        }

        // A stored state never changes, so these are never raised.
        public event EventHandler StatusChanged { add { } remove { } }
        public event EventHandler ActivityChanged { add { } remove { } }

        public Task<GenerateItemPreviewsWithStudioResult> ExecuteAsync()
        {
            throw new InvalidOperationException("A finished action's stored state does not run again");
        }

        public Task<bool> CanBeCancelledAsync()
        {
            return Task.FromResult(false);
        }

        public Task<bool> TryCancelAsync()
        {
            return Task.FromResult(false);
        }

        public IGeneratePreviewsAction GetStateRepresentingAction()
        {
            return this;
        }
    }
}
