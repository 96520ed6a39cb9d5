/*
 * Holds the item and version details for the workflows presenter; both are set only in the
 * constructor.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
	public class ShowVersionWorkflowsOptions
	{
		public IBaseItem Item { get; private set; }
		public IVersionDetails Version { get; private set; }

		public ShowVersionWorkflowsOptions(IBaseItem item, IVersionDetails version)
		{
			this.Item = item;
			this.Version = version;
		}
	}
}
