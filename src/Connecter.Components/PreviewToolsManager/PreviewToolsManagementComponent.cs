/*
 * Keeps preview tool windows stacked so that only the most recently opened one is shown: the
 * constructor subscribes to the opened and closed events of every imported
 * IPreviewToolPresenterService, and mOpenedTools records the open tools in opening order. Opening
 * a tool hides the current top one. Closing the top one shows the one beneath it, and closing a
 * tool when at most one is recorded asks the main window to activate through the message mediator.
 */
using Connecter.Extensibility;
using Connecter.Messaging;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Components.PreviewToolsManager
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class PreviewToolsManagementComponent : ApplicationComponentBase
    {
        private readonly IMessageMediator mMessageMediator;
        /// <summary>
        /// Ordered from oldest to newest, so the last element is the tool currently on top.
        /// </summary>
        private readonly List<IPreviewToolPresenterService> mOpenedTools = new List<IPreviewToolPresenterService>();

        [ImportingConstructor]
        public PreviewToolsManagementComponent(IMessageMediator messageMediator, [ImportMany] IEnumerable<IPreviewToolPresenterService> previewToolPresenterServices)
        {
            mMessageMediator = messageMediator;

            foreach (var previewToolPresenterService in previewToolPresenterServices)
            {
                previewToolPresenterService.ToolOpened += OnPreviewToolPresenterToolOpenedEventHandler;
                previewToolPresenterService.ToolClosed += OnPreviewToolPresenterToolClosedEventHandler;
            }
        }

        private void OnPreviewToolPresenterToolOpenedEventHandler(object sender, System.EventArgs e)
        {
            if (mOpenedTools.Any())
                mOpenedTools.Last().HideTool();

            mOpenedTools.Add((IPreviewToolPresenterService)sender);
        }

        private void OnPreviewToolPresenterToolClosedEventHandler(object sender, System.EventArgs e)
        {
            var source = (IPreviewToolPresenterService)sender;
            // With tools A, B and C open, closing C shows B; closing A while C is on top shows
            // nothing new and only removes A from the list.
            if (mOpenedTools.Count > 1)
            {
                if (ReferenceEquals(mOpenedTools.Last(), source))
                    mOpenedTools[mOpenedTools.Count - 2].ShowTool();
            }
            else
            {
                ActivateMainWindow();
            }
            mOpenedTools.Remove(source);
        }

        private void ActivateMainWindow()
        {
            mMessageMediator.SendMessage<string>("ActivateMainWindow");
        }
    }
}
