/*
 * Popup notification data: message, short description, icon ID, a display duration and its action
 * buttons.
 */
using System;
using System.Collections.Generic;
using Connecter.Services;

namespace Connecter
{
    public interface IPopupNotification
    {
        string Message { get; }
        string ShortDescription { get; }
        string IconID { get; }
        TimeSpan Duration { get; }
        IEnumerable<IButtonInfo> ActionButtons { get; }
    }
}
