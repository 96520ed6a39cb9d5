/*
 * Carries the item to move and its new path; the item is cast to BaseItem, which throws for
 * another IBaseItem implementation.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    internal class RelocateItemActionParams
    {
        public BaseItem Item { get; private set; }

        public FilePath NewFilePath { get; private set; }

        public RelocateItemActionParams(IBaseItem item, FilePath newFilePath)
		{
		    Item = (BaseItem)item;
			NewFilePath = newFilePath;
		}
    }
}
