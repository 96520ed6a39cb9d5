/*
 * Holds the studio packaging settings edited in the Package Studio dialog. WithDefaults seeds the
 * name from the file name without its extension, an empty author and description, the VRay
 * renderer and the studio file path, and it leaves DestDirectoryPath unset.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    using Connecter.IO;
    using Connecter.Model;

    internal class PackageStudioSettings : PackagePreviewRenderingStudioDetails
    {
        public static PackageStudioSettings WithDefaults(FilePath filePath)
        {
            return new PackageStudioSettings()
            {
                Name = filePath.FileName.NameWithoutExtension,
                Author = string.Empty,
                Description = string.Empty,
                Renderer = Renderers.VRay,
                StudioFilePath = filePath
            };
        }

        private static DirectoryPath mDestDirectoryPath;

        public DirectoryPath DestDirectoryPath
        {
            get
            {
                return mDestDirectoryPath;
            }

            set
            {
                mDestDirectoryPath = value;
            }
        }
    }
}
