using Connecter.Components.MessageLogViewer;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using System;

namespace Connecter.ViewModels.MessageLogViewer
{
    /// <summary>
    /// One row in the message log grid; CreatedAt feeds the ascending sort.
    /// </summary>
    internal class MessageLogEntryViewModel : VirtualizedDataGridRowViewModelBase, IContainCreatedAt
    {
        private readonly ITextInputDialog mTextInputDialog;

        private readonly MessageLogViewerEntry mEntry;

        public string Name
        {
            get { return mEntry.Name; }
        }

        public string Type
        {
            get { return mEntry.Type; }
        }

        public string DateText
        {
            // Formatted with the current culture's default date and time pattern.
            get { return mEntry.Timestamp.ToString(); }
        }

        public string MessageText
        {
            get { return mEntry.MessageAsText; }
        }

        public DateTime CreatedAt
        {
            get { return mEntry.Timestamp; }
        }

        public DelegateCommand ViewMessageTextCommand { get; private set; }

        private void ViewMessageTextCommandAction()
        {
            // Not awaited; the dialog opens while the command returns at once. The entry's Type is
            // used as the title and the full text is shown in a multi-line box.
            mTextInputDialog.ShowDialogAsync(Type, MessageText, TextInputMode.MultiLine);
        }


        public MessageLogEntryViewModel(ITextInputDialog textInputDialog, MessageLogViewerEntry entry)
        {
            mTextInputDialog = textInputDialog;
            mEntry = entry;
            ViewMessageTextCommand = new DelegateCommand(ViewMessageTextCommandAction);
        }
    }
}
