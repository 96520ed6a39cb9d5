/*
 * Holds what an add-or-update message carries: the file path, an optional description, and the
 * category and preview arrays with the flags that go with them.
 */
namespace Connecter.Model.MaxIntegration
{
    public class AddUpdateMessageContentBase
    {
        public string FileFullPath { get; set; }

        public string Description { get; set; }

        public bool RemoveOldCategories { get; set; }

        public Category[] Categories { get; set; }

        public bool RemoveOldPreviews { get; set; }

        public bool AutoHidePreviews { get; set; }

        public Preview[] Previews { get; set; }
    }
}
