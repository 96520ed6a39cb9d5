/*
 * Describes a dialog with a caption, an icon and an ordered list of buttons. Each button is a
 * ButtonInfo pairing a caption, an action and a close-on-click setting. The buttons live in one
 * private list: SetButtons replaces its contents, while AddButton and AddButtons append in call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Services
{
    /// <summary>
    /// All values are fixed at construction.
    /// </summary>
    public class ButtonInfo : IButtonInfo
    {
        public string Caption { get; private set; }

        public Action Action { get; private set; }

        public bool CloseOnButtonClick { get; private set; }

        public ButtonInfo(string caption, Action action, bool closeOnButtonClick = false)
        {
            Caption = caption;
            Action = action;
            CloseOnButtonClick = closeOnButtonClick;
        }
    }

    public class MultiButtonDialogOptions
    {
        private readonly List<IButtonInfo> mButtons;

        public string Caption { get; set; }

        public IconID IconID { get; set; }

        public bool CloseOnButtonClick { get; set; }

        /// <summary>
        /// Returns the list itself, not a copy. Enumerating after a later AddButton therefore sees
        /// the new button, and changing the buttons while enumerating throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<IButtonInfo> Buttons => mButtons;

        public MultiButtonDialogOptions()
        {
            mButtons = new List<IButtonInfo>();
        }

        /// <summary>
        /// Defaults the icon to the "SettingsIconGeometry" key.
        /// </summary>
        public MultiButtonDialogOptions(string caption, bool closeOnButtonClick = false)
            : this(caption, "SettingsIconGeometry", closeOnButtonClick)
        {
        }

        public MultiButtonDialogOptions(string caption, IconID iconID, bool closeOnButtonClick = false)
            : this()
        {
            Caption = caption;
            IconID = iconID;
            CloseOnButtonClick = closeOnButtonClick;
        }

        /// <summary>
        /// Replaces rather than appends. A null argument throws from AddRange after the list has
        /// already been cleared.
        /// </summary>
        public void SetButtons(params IButtonInfo[] buttons)
        {
            mButtons.Clear();
            mButtons.AddRange(buttons);
        }

        public void SetButtons(IEnumerable<IButtonInfo> buttons)
        {
            mButtons.Clear();
            mButtons.AddRange(buttons);
        }

        /// <summary>
        /// Attaches an empty action, so the button itself runs no code.
        /// </summary>
        public void AddButton(string content, bool closeOnButtonClick = false)
        {
            AddButtons(new ButtonInfo(content, () => { }, closeOnButtonClick));
        }

        public void AddButton(string content, Action action, bool closeOnButtonClick = false)
        {
            AddButtons(new ButtonInfo(content, action, closeOnButtonClick));
        }

        /// <summary>
        /// Wraps the async delegate in a synchronous Action that starts the task and discards it.
        /// The click does not wait for completion, and faults in the returned task are not observed
        /// here. An exception thrown before the delegate's first await still surfaces from the
        /// click.
        /// </summary>
        public void AddButtonWithAsyncAction(string content, Func<Task> asyncAction, bool closeOnButtonClick = false)
        {
            AddButtons(new ButtonInfo(content, () => { asyncAction.Invoke(); }, closeOnButtonClick));
        }

        public void AddButtons(params IButtonInfo[] buttons)
        {
            mButtons.AddRange(buttons);
        }

        public void AddButtons(IEnumerable<IButtonInfo> buttons)
        {
            mButtons.AddRange(buttons);
        }

        public void ClearButtons()
        {
            mButtons.Clear();
        }
    }
}
