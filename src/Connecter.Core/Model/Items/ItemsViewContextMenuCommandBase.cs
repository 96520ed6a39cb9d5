/*
 * Base class for commands on the items view itself rather than on items, so no context is passed.
 * ID defaults to the type name and OrderingPriority to double.MaxValue. Execute delegates to
 * OnExecute, which subclasses must implement along with Group and GetStatus.
 */
using JetBrains.Annotations;
using Connecter.Model.Items;

namespace Connecter.Model.Items
{
    public abstract class ItemsViewContextMenuCommandBase : IItemsViewContextMenuCommand
    {
        protected ItemsViewContextMenuCommandBase()
        {
        }

        public virtual string ID
        {
            get { return GetType().Name; }
        }

        public virtual double OrderingPriority
        {
            get { return double.MaxValue; }
        }

        public abstract GroupDescription Group { get; }

        public abstract CommandStatus GetStatus();

		public void Execute()
		{
			OnExecute();
		}

		protected abstract void OnExecute();
    }
}
