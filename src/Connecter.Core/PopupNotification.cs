/*
 * Describes one popup: a message, a short description, an icon resource key, a display duration
 * and a list of action buttons. Every constructor chain ends in the four-argument constructor, so
 * the string fields default to empty and Duration defaults to TimeSpan.Zero unless given. The
 * constructors that take buttons then append them. The WithButton factories wrap a caption,
 * handler and close flag in one ButtonInfo, and they may set IconID or Duration afterwards through
 * the private setters.
 */
using System;
using System.Collections.Generic;
using Connecter.Services;

namespace Connecter
{
    public class PopupNotification : IPopupNotification
    {
        public static PopupNotification WithButton(string message, string buttonCaption, Action buttonAction, bool closeOnButtonClick = false)
        {
            return new PopupNotification(message, new ButtonInfo(buttonCaption, buttonAction, closeOnButtonClick));
        }
        
        public static PopupNotification WithButton(string message, IconID iconID, string buttonCaption, Action buttonAction, bool closeOnButtonClick = false)
        {
            // IconID is set after construction because no constructor takes both buttons and an
            // icon.
            var popupNotification = new PopupNotification(message, new ButtonInfo(buttonCaption, buttonAction, closeOnButtonClick));
            popupNotification.IconID = (string)iconID;
            return popupNotification;
        }

        public static PopupNotification WithButton(string message, string buttonCaption, bool closeOnButtonClick, TimeSpan duration, Action buttonAction)
        {
            var popupNotification = new PopupNotification(message, new ButtonInfo(buttonCaption, buttonAction, closeOnButtonClick));
            popupNotification.Duration = duration;
            return popupNotification;
        }

        public string Message { get; private set; }
        public string ShortDescription { get; private set; }
        public string IconID { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Returns the live list rather than a copy, so buttons added later through AddButton are
        /// visible to anyone already holding this sequence.
        /// </summary>
        public IEnumerable<IButtonInfo> ActionButtons { get { return mButtons; } }

        public PopupNotification(string message) : this(message, string.Empty, string.Empty)
        { }

        public PopupNotification(string message, params IButtonInfo[] buttons)
            : this(message, string.Empty, string.Empty)
        {
            // The mButtons field initializer ran as part of the chained constructor, so the list
            // already exists here.
            mButtons.AddRange(buttons);
        }

        public PopupNotification(string message, TimeSpan duration, params IButtonInfo[] buttons)
            : this(message, string.Empty, string.Empty, duration)
        {
            mButtons.AddRange(buttons);
        }

        public PopupNotification(string message, TimeSpan duration)
            : this(message, string.Empty, string.Empty, duration)
        { }

        public PopupNotification(string message, string shortDescription) : this(message, shortDescription, string.Empty)
        { }

        /// <summary>
        /// When no duration is supplied, TimeSpan.Zero is used.
        /// </summary>
        public PopupNotification(string message, string shortDescription, string iconID) : this(message, shortDescription, iconID, TimeSpan.Zero)
        { }

        public PopupNotification(string message, string shortDescription, TimeSpan duration) : this(message, shortDescription, string.Empty, duration)
        { }

        public void AddButton(string caption, Action action)
        {
            mButtons.Add(new ButtonInfo(caption, action));
        }

        private readonly List<IButtonInfo> mButtons = new List<IButtonInfo>();

        public PopupNotification(string message, string shortDescription, string iconID, TimeSpan duration)
        {
            Message = message;
            IconID = iconID;
            ShortDescription = shortDescription;
            Duration = duration;
        }
    }
}
