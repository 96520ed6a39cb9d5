/*
 * Holds the path of the file that GetCustomVersionPreviewSourceAction turns into a preview.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.IO;

    internal class GetCustomVersionPreviewSourceActionParams
    {
        public GetCustomVersionPreviewSourceActionParams(FilePath customPreviewFilePath)
        {
            CustomPreviewFilePath = customPreviewFilePath;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public FilePath CustomPreviewFilePath
        {
            get;
            private set;
        }
    }
}
