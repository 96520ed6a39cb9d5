namespace Connecter.ViewModels
{
    using System;

    using Connecter.Components.ManageExternalFiles;
    using Connecter.Model;

    /// <summary>
    /// The main view model of the <see cref="IManageExternalFilesView"/> which may contain e.g. one or more
    /// <see cref="IManageExternalFilesPopupViewModel"/>.
    /// </summary>
    public interface IManageExternalFilesMainViewModel : IDisposable
    {
        /// <summary>
        /// True while the active popup is renaming; toggled by EnterRenameMode and ExitRenameMode.
        /// </summary>
        bool IsInRenameMode
        {
            get;
        }

        /// <summary>
        /// Request raised so the hosting view closes this view model.
        /// </summary>
        IViewModelRequest CloseRequest
        {
            get;
        }

        /// <summary>
        /// Must be called before use with the parameters describing which files to manage.
        /// </summary>
        void Initialize(ManageExternalFilesParams prms);

        /// <summary>
        /// Put the active popup in rename mode.
        /// </summary>
        void EnterRenameMode();

        /// <summary>
        /// Take the active popup out of rename mode.
        /// </summary>
        void ExitRenameMode();
    }
}
