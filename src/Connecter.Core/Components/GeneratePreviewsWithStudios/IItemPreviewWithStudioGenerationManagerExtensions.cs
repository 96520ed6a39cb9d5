/*
 * Checks on a background task whether any of the manager's actions that have not started or are
 * still running targets one of the given items, matching by file path. Paths are gathered into a
 * set once, so each action costs one lookup, and an empty item list yields false.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    public static class IItemPreviewWithStudioGenerationManagerExtensions
    {
        public static Task<bool> HasPendinOrRunningActionsForItemsAsync(this IItemPreviewWithStudioGenerationManager manager, IEnumerable<IBaseItem> items)
        {
            return Task.Run(() =>
                            {
                                var itemPaths = items.Select(i => i.FilePath).ToHashSet();
                                return manager.Actions.Where(a => a.Status == ActionExecutionStatus.NotRunning || a.Status == ActionExecutionStatus.Running)
                                                      .Any(a => itemPaths.Contains(a.ItemFilePath));
                            });
        }
    }
}
