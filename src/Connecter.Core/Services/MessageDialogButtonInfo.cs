/*
 * Pairs a button caption with an optional action. ShowError runs that action when the dialog
 * returns this button's result.
 */
using System;

namespace Connecter.Services
{
    public class MessageDialogButtonInfo
    {
        public string Caption { get; set; }

        public Action OnClicked { get; set; }

        public MessageDialogButtonInfo()
        {
        }

        public MessageDialogButtonInfo(string caption, Action onClicked = null)
        {
            Caption = caption;
            OnClicked = onClicked;
        }
    }
}
