/*
 * Watermark text box checking typed input against the file-system item name validator.
 */
namespace Connecter.Controls
{
    public class FileNameTextBox : TextValidatingWatermarkTextBox
    {
        public FileNameTextBox()
        {
            TextValidator = TextValidators.FileSystemItemNameTextValidator;
        }
    }
}
