/*
 * Keeps a priority-ordered registry of feedback tools and picks which one to open for a target
 * file or a feedback state. Tools join through RegisterTool, which re-sorts the list and
 * subscribes to their open and close events, so the set of currently opened tools is tracked.
 * Lookups scan tools in descending priority and fall back to the first Main tool where a method
 * allows it. Availability is decided once, at construction, from the active workspace type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    [Export(typeof(IFeedbackToolsSuite))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FeedbackToolsSuite : IFeedbackToolsSuite
    {
        private IFeedbackTool MainTool => mTools.FirstOrDefault(t => t.Type == FeedbackToolType.Main);
        private IEnumerable<IFeedbackTool> AdditionalTools => mTools.Where(t => t.Type == FeedbackToolType.Additional);

        public bool IsAvailable { get; private set; }

        public IReadOnlyList<IFeedbackTool> Tools => mTools;

        [ImportingConstructor]
        public FeedbackToolsSuite(ISettingsManager settingsManager)
        {
            // Computed only here, so a later change of workspace does not change it for this
            // shared instance.
            IsAvailable = settingsManager.ActiveWorkspace != null && settingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork;
        }

        public async Task OpenFeedbackAsync(FeedbackTarget target)
        {
            var tool = TryFindToolForTarget(target) ?? MainTool;
            await tool.OpenAsync(target);
        }

        public void RegisterTool(IFeedbackTool tool)
        {
            // OrderByDescending is stable, so tools with equal priority keep their registration
            // order. The array is replaced rather than changed, so an enumeration already under
            // way keeps its old snapshot.
            mTools = mTools
                .Add(tool)
                .OrderByDescending(t => t.Priority)
                .ToImmutableArray();

            tool.ToolOpened += OnToolOpenedEventHandler;
            tool.ToolClosed += OnToolClosedEventHandler;
        }

        public bool SwitchTool(FeedbackState feedbackState)
        {
            // Returns false only when no tool supports the state and no Main tool is registered.
            // True means the open was started, without waiting for it to finish.
            var tool = mTools.FirstOrDefault(t => t.Supports(feedbackState)) ?? MainTool;
            if (tool != null) {
                tool.OpenAsync(feedbackState);
                return true;
            }
            return false;
        }

        public bool SwitchToAdditionalTool(FeedbackState feedbackState)
        {
            var tool = AdditionalTools.FirstOrDefault(t => t.Supports(feedbackState));
            if (tool != null) {
                tool.OpenAsync(feedbackState);
                return true;
            }
            return false;
        }

        private IFeedbackTool TryFindToolForTarget(FeedbackTarget target)
        {
            var fileExtension = target.GetTargetFilePath().FileExtension;
            return Tools.FirstOrDefault(t => t.Supports(fileExtension));
        }

        private List<IFeedbackTool> mOpenedTools = new List<IFeedbackTool>();
        private ImmutableArray<IFeedbackTool> mTools = ImmutableArray<IFeedbackTool>.Empty;

        private void OnToolOpenedEventHandler(object sender, EventArgs e)
        {
            mOpenedTools.Add((IFeedbackTool)sender);
        }

        private void OnToolClosedEventHandler(object sender, EventArgs e)
        {
            mOpenedTools.Remove((IFeedbackTool)sender);
        }
    }
}
