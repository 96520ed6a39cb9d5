/*
 * Carries the items whose stored version content RestoreStoredContentAction checks and restores.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RestoreStoredContentActionParams
    {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public RestoreStoredContentActionParams(IEnumerable<IBaseItem> items)
        {
            Items = items;
        }
    }
}
