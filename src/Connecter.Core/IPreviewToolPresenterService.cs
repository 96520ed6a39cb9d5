/*
 * Dispatcher object that shows and hides a preview tool, tells whether it is open, and has opened
 * and closed events.
 */
using System;

namespace Connecter
{
    public interface IPreviewToolPresenterService : IDispatcherObject
    {
        bool IsToolOpened { get; }
        void HideTool();
        void ShowTool();
        event EventHandler ToolOpened;
        event EventHandler ToolClosed;
    }
}
