/*
 * Builds the Open, Open with, Open in Explorer and Properties context menu commands for one
 * external file. Every action and the shared enabled check go through GetFullPath, which picks the
 * best known location of the file from the wrapped view model. When the menu opens, each command
 * is refreshed, so its enabled state reflects the file's current paths rather than those it had at
 * construction.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using sybelio.Diagnostics;
    using sybelio.Native;
    using System.Collections.Immutable;
    using System.IO;
    using System.Linq;

    using static Connecter.WindowsUtils;

    internal class ExternalFileContextMenuViewModel : BaseViewModel
    {
        private readonly ExternalFileViewModel mExternalFile;
        private bool mIsContextMenuOpened;

        /// <summary>
        /// The four commands in menu order; the array is fixed in the constructor.
        /// </summary>
        public ImmutableArray<IViewModelCommand> ContextMenuCommands { get; private set; }

        public bool IsContextMenuOpened
        {
            get { return mIsContextMenuOpened; }
            set
            {
                if (mIsContextMenuOpened == value)
                {
                    return;
                }

                OnPropertyChanging("IsContextMenuOpened");

                mIsContextMenuOpened = value;

                OnPropertyChanged("IsContextMenuOpened");
                OnIsContextMenuOpenedChanged();
            }
        }

        private void OnIsContextMenuOpenedChanged()
        {
            // Refreshes only when the menu opens; closing it leaves the commands as they are. The
            // cast to ViewModelCommand holds because the constructor puts only ViewModelCommand
            // instances in the array; an array entry of another IViewModelCommand type would throw
            // InvalidCastException here.
            if(mIsContextMenuOpened)
            {
                var commands = ContextMenuCommands;
                foreach(ViewModelCommand command in commands)
                {
                    command.RefreshProperties();
                }            
            }
        }

        #region Open

        public IViewModelCommand OpenCommand { get; private set; }
        
        private void OpenCommandAction() => TryOpenFile(GetFullPath());

        #endregion // Open


        #region OpenWith

        public IViewModelCommand OpenWithCommand { get; private set; }
        
        private void OpenWithCommandAction() => TryRunOpenWith(GetFullPath());

        #endregion // OpenWith


        #region OpenInExplorer

        public IViewModelCommand OpenInExplorerCommand { get; private set; }

        private void OpenInExplorerCommandAction() => OpenFileInExplorer(GetFullPath());

        #endregion // OpenInExplorer


        #region Properties

        public IViewModelCommand PropertiesCommand { get; private set; }

        private void PropertiesCommandAction()
        {
            // Failures from the native call are logged instead of propagated, so the exception
            // does not leave the command action.
            try
            {
                NativeMethods.ShowFileProperties(GetFullPath());
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "exception while trying to open windows properties for: {0}", mExternalFile.FullPath);
            }
        }

        #endregion // Properties


        #region Constructors

        public ExternalFileContextMenuViewModel(ExternalFileViewModel externalFile)
        {
            mExternalFile = externalFile;

            // All four commands share AreCommandsEnabled, so they are enabled or disabled
            // together.
            OpenCommand =
                new ViewModelCommand(this, "Open", OpenCommandAction, AreCommandsEnabled, visibleWhenDisabled: true);

            OpenWithCommand =
                new ViewModelCommand(this, "Open with", OpenWithCommandAction, AreCommandsEnabled, visibleWhenDisabled: true);

            OpenInExplorerCommand =
                new ViewModelCommand(this, "Open in Explorer", OpenInExplorerCommandAction, AreCommandsEnabled, visibleWhenDisabled: true);

            PropertiesCommand =
                new ViewModelCommand(this, "Properties", PropertiesCommandAction, AreCommandsEnabled, visibleWhenDisabled: true);

            ContextMenuCommands = ImmutableArray.
                Create<IViewModelCommand>(OpenCommand,
                                          OpenWithCommand,
                                          OpenInExplorerCommand,
                                          PropertiesCommand);
        }

        #endregion // Constructors

        /// <summary>
        /// True only when GetFullPath finds some path. With no directory, no found-in directory and
        /// no last-seen directory, all four commands are disabled.
        /// </summary>
        private bool AreCommandsEnabled() => GetFullPath().IsNullOrEmpty() == false;

        /// <summary>
        /// Chooses the path in order of preference. It uses the file's own FullPath when its
        /// directory is known, else FileName joined to the found-in directory, else FileName joined
        /// to the first entry of GetFoundInDirectories, else an empty string. For example, with no
        /// directory, found-in directory C:\Maps and file name wall.png, the result is
        /// C:\Maps\wall.png.
        /// </summary>
        private string GetFullPath()
        {
            if (mExternalFile.DirectoryFullPath.IsNullOrEmpty() == false)
            {
                return mExternalFile.FullPath;
            }

            if (mExternalFile.FoundInDirectoryFullPath.IsNotNullOrEmpty())
            {
                return Path.Combine(mExternalFile.FoundInDirectoryFullPath, mExternalFile.FileName);
            }

            var lastSeenPaths = mExternalFile.GetFoundInDirectories();
            if (lastSeenPaths.Any())
            {
                return Path.Combine(lastSeenPaths.First().FullPath, mExternalFile.FileName);
            }

            return string.Empty;
        }
    }
}
