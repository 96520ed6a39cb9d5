/*
 * Holds the data for one popup notification: message, short description, icon ID, duration and a
 * list of action buttons. Every constructor chains into the four-argument one. Arguments left out
 * become empty strings or TimeSpan.Zero, and buttons are added either through the params
 * constructor or later through AddButton.
 */
using System;
using System.Collections.Generic;
using Connecter.Services;

namespace Connecter
{
    public class PopupNotification : IPopupNotification
    {
        /// <summary>
        /// Created with the object, so ActionButtons is never null, even when no button is given.
        /// </summary>
        private readonly List<IButtonInfo> mButtons = new List<IButtonInfo>();

        public string Message { get; private set; }
        public string ShortDescription { get; private set; }
        public string IconID { get; private set; }
        public TimeSpan Duration { get; private set; }
        /// <summary>
        /// Returns the inner list itself, so buttons added later through AddButton appear to anyone
        /// already holding this sequence.
        /// </summary>
        public IEnumerable<IButtonInfo> ActionButtons { get { return mButtons; } }

        public static PopupNotification WithButton(string message, string buttonCaption, Action buttonAction)
        {
            // Builds a notification with exactly one ButtonInfo and default description, icon and
            // duration.
            return new PopupNotification(message, new ButtonInfo(buttonCaption, buttonAction));
        }

        public PopupNotification(string message)
            : this(message, string.Empty, string.Empty, TimeSpan.Zero)
        {
        }

        public PopupNotification(string message, params IButtonInfo[] buttons)
            : this(message, string.Empty, string.Empty, TimeSpan.Zero)
        {
            // Runs after the chained constructor has set the text fields, and appends the buttons
            // in the order given.
            mButtons.AddRange(buttons);
        }

        public PopupNotification(string message, TimeSpan duration)
            : this(message, string.Empty, string.Empty, duration)
        {
        }

        public PopupNotification(string message, string shortDescription)
            : this(message, shortDescription, string.Empty, TimeSpan.Zero)
        {
        }

        public PopupNotification(string message, string shortDescription, string iconID)
            : this(message, shortDescription, iconID, TimeSpan.Zero)
        {
        }

        public PopupNotification(string message, string shortDescription, TimeSpan duration)
           : this(message, shortDescription, string.Empty, duration)
        {
        }

        public PopupNotification(string message, string shortDescription, string iconID, TimeSpan duration)
        {
            Message = message;
            IconID = iconID;
            ShortDescription = shortDescription;
            Duration = duration;
        }

        public void AddButton(string caption, Action action)
        {
            mButtons.Add(new ButtonInfo(caption, action));
        }
    }
}
