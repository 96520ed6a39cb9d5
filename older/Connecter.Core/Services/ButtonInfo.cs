/*
 * Immutable pairing of a button caption with the Action it runs, exposed through IButtonInfo.
 */
#region Directives

using System;

#endregion

namespace Connecter.Services {
    public class ButtonInfo: IButtonInfo {
        public string Caption { get; private set; }
        public Action Action { get; private set; }

        public ButtonInfo(string caption, Action action) {
            Caption = caption;
            Action = action;
        }
    }
}
