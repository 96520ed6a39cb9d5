/*
 * Reports whether a dialog is open and raises events on open and close.
 */
using System;

namespace Connecter.UI
{
    public interface IDialogPresenterService
    {
        bool IsDialogOpened { get; }
        event EventHandler DialogOpened;
        event EventHandler DialogClosed;
    }
}
