/*
 * Reports the result of restoring a file to a version: a failure holds no bytes, and a success
 * holds the content and sets the inherited IsSuccessful flag.
 */
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class UpdateFileContentToVersionResult : VersionControlActionResult
    {
        public static UpdateFileContentToVersionResult Failed()
        {
            // Content is null, and IsSuccessful is left at whatever value the base class gives it.
            return new UpdateFileContentToVersionResult(null);
        }

        public static UpdateFileContentToVersionResult Successful(byte[] fileContent)
        {
            // Only this factory sets the flag; the public constructor never does.
            return new UpdateFileContentToVersionResult(fileContent)
            {
                IsSuccessful = true
            };
        }
        
        public byte[] FileContent { get; private set; }

        public UpdateFileContentToVersionResult(byte[] fileContent)
        {
            FileContent = fileContent;
        }
    }
}
