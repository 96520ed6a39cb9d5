using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.IO;
using Forms = System.Windows.Forms;

namespace Connecter.Services
{
    /// <summary>
    /// The system folder picker behind <see cref="IFolderBrowserDialog"/> (written from its
    /// callers: the folder-browse extensions and the dynamic attribute folder fields, which reach
    /// it through <see cref="Instance"/>). Cancel gives a canceled result with an empty path.
    /// </summary>
    [ExportService(ServiceType.Runtime, typeof(IFolderBrowserDialog))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FolderBrowserDialogPresenter : DispatcherObjectBase<IFolderBrowserDialog>, IFolderBrowserDialog
    {
        private static FolderBrowserDialogPresenter sInstance;

        [ImportingConstructor]
        public FolderBrowserDialogPresenter(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        public static FolderBrowserDialogPresenter Instance
        {
            get { return sInstance ?? (sInstance = new FolderBrowserDialogPresenter(CompositionCore.Get<IDispatcherService>())); }
        }

        public FolderBrowserDialogResult ShowDialog(FolderBrowserDialogOptions options)
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.Description = options.Title;
                dialog.RootFolder = options.RootFolder;
                if (options.InitialDirectoryPath != null && !string.IsNullOrEmpty(options.InitialDirectoryPath.FullPath))
                    dialog.SelectedPath = options.InitialDirectoryPath.FullPath;

                if (dialog.ShowDialog() != Forms.DialogResult.OK)
                    return FolderBrowserDialogResult.Canceled();

                return FolderBrowserDialogResult.WithDirectoryPath(DirectoryPath.Create(dialog.SelectedPath));
            }
        }
    }
}
