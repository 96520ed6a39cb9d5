/*
 * Builds the progress text shown while a copy or move runs, naming the single item or counting
 * several.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CopyMoveFiles
{
    internal static class LoadingMessages
    {
        public static string GetCopyMoveRepositoriesLoadingMessage(CopyMoveAction action, IEnumerable<IRepository> repositories)
        {
            var builder = new StringBuilder();
            // Any action value other than Copy produces the "Moving " prefix.
            if (action == CopyMoveAction.Copy)
            {
                builder.Append("Copying ");
            }
            else 
            {
                builder.Append("Moving ");
            }

            // A single repository is named, for example "Copying 'Docs'"; any other count,
            // including zero, gives a count such as "Moving 3 folders...".
            if (repositories.Count() == 1)
            {
                builder.AppendFormat("'{0}'", repositories.First().Name);
            }
            else 
            {
                builder.AppendFormat("{0} folders...", repositories.Count());
            }

            return builder.ToString();
        }

        public static string GetCopyMoveItemsLoadingMessage(CopyMoveAction action, IReadOnlyList<CopyMoveItemData> itemsData)
        {
            var builder = new StringBuilder();
            if (action == CopyMoveAction.Copy)
            {
                builder.Append("Copying ");
            }
            else
            {
                builder.Append("Moving ");
            }

            // With one item the message shows its file name, for example "Moving 'a.txt'";
            // otherwise it shows the count, such as "Copying 2 files...", and zero items gives
            // "Copying 0 files...".
            if (itemsData.Count == 1)
            {
                builder.AppendFormat("'{0}'", itemsData.First().Item.FileName.Value);
            }
            else
            {
                builder.AppendFormat("{0} files...", itemsData.Count);
            }

            return builder.ToString();
        }
    }
}
