/*
 * Execution policy that blocks item actions inside the revision downloads directory named in
 * VersionControlSystemSettings, which MEF supplies through the importing constructor.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class RevisionItemsActionExecutionPolicy : IItemsActionExecutionPolicy
    {
        private readonly VersionControlSystemSettings mVersionControlSystemSettings;
        [ImportingConstructor]
        public RevisionItemsActionExecutionPolicy(VersionControlSystemSettings versionControlSystemSettings)
        {
            mVersionControlSystemSettings = versionControlSystemSettings;
        }

        /// <summary>
        /// Returns false when the item's directory equals that directory or lies beneath it; for
        /// example, with downloads at D:\Rev, an item in D:\Rev\a gives false.
        /// </summary>
        public bool CanExecuteActionOn(IBaseItem item)
        {
            return !item.DirectoryPath.IsEqualToOrSubdirectoryOf(mVersionControlSystemSettings.RevisionDownloadsDirectory);
        }
    }
}
