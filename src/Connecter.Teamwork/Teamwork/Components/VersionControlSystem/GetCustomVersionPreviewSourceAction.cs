/*
 * Builds a custom version preview from a file path. PreviewSourceService reads the file through
 * the given file system and preview generator, and the resulting file name, image data and
 * thumbnail data are copied into a CustomVersionPreviewSource.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.Model;
    using Connecter.Model.Items;
    using sybelio.IO;
    using System.Threading.Tasks;

    internal class GetCustomVersionPreviewSourceAction
    {
        public GetCustomVersionPreviewSourceAction(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, GetCustomVersionPreviewSourceActionParams prms)
        {
            mFileSystem = fileSystem;
            mPreviewsGenerator = previewsGenerator;
            mParams = prms; 
        }

        /// <summary>
        /// ConfigureAwait(false) lets the continuation run without returning to the caller's
        /// synchronization context.
        /// </summary>
        public async Task<CustomVersionPreviewSource> ExecuteAsync()
        {                        
            VersionPreviewSource previewSource = await PreviewSourceService.GetPreviewSourceFromFileAsync(mFileSystem, mPreviewsGenerator, mParams.CustomPreviewFilePath).ConfigureAwait(false);
                        
            // Only these three fields of the service result are carried over into the returned
            // object.
            return new CustomVersionPreviewSource(previewSource.PreviewFileName, previewSource.ImageData, previewSource.ThumbnailData);
        }

        private readonly IFileSystem mFileSystem;

        private readonly IPreviewsGenerator mPreviewsGenerator;

        private readonly GetCustomVersionPreviewSourceActionParams mParams;
    }
}
