/*
 * Holds the items for the workflows-on-multiple-versions dialog. The sequence is stored as passed
 * and cannot be reassigned after construction.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
    public class WorkflowsOnMultipleVersionsDialogOptions
    {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public WorkflowsOnMultipleVersionsDialogOptions(IEnumerable<IBaseItem> items)
        {
            this.Items = items;
        }
    }
}
