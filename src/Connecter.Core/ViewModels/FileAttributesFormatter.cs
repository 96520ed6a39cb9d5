/*
 * Turns a byte count into FileUtils' readable size text, returning an empty string when that text
 * is "0 B".
 */
namespace Connecter.ViewModels
{
    using sybelio.IO;

    public static class FileAttributesFormatter
    {
        #region Public Static Methods

        public static string FormatFileSize(long size)
        {
            string output = FileUtils.GetSizeReadable(size);
            // The check compares the formatted text, so any size FileUtils renders as "0 B" is
            // blanked.
            if (output == "0 B")
            {
                return string.Empty;
            }

            return FileUtils.GetSizeReadable(size);
        }

        #endregion Public Static Methods
    }
}
