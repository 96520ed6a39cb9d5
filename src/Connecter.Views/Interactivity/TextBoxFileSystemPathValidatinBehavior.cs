/*
 * Limits a TextBox to text that FileSystemPathValidator.HasInvalidCharsInName does not flag. Empty
 * text is not replaced on focus loss, and Enter is not marked handled, so the key keeps routing.
 */
using Connecter.IO;

namespace Connecter.Interactivity
{
    class TextBoxFileSystemPathValidatinBehavior : TextBoxInputBehaviorBase
    {
        protected override string ValueWhenEmpty { get { return null; } }
        protected override bool ShouldHandleEnterKeyDown { get { return false; } }

        protected override bool ValidateText(string text)
        {
            return FileSystemPathValidator.HasInvalidCharsInName(text) == false;
        }
    }
}
