/*
 * Base for version-control item commands. It derives the ID from the runtime type name, so each
 * subclass gets its own ID, and it places every subclass in the version-control group at the
 * highest ordering priority.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal abstract class VCSItemsContextMenuCommandBase : ItemsContextMenuCommandBase
    {
        public override string ID => GetType().Name;

        public override double OrderingPriority => double.MaxValue;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.VersionControl;

        protected bool HasItemsWithoutVersions(ItemsContextMenuCommandContext ctx)
        {
            // Any stops at the first unversioned item; an empty selection gives false.
            return ctx.EnumerateSelectedItems().Any(i => !i.HasVersions());
        }
    }
}
