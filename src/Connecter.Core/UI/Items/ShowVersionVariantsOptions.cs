/*
 * Holds the item, version and version details for the version variants presenter. The values are
 * set only in the constructor, which does no null checks.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
	public class ShowVersionVariantsOptions
	{
		public IBaseItem Item { get; private set; }
		public IItemVersion Version { get; private set; }
		public IVersionDetails VersionDetails { get; private set; }

		public ShowVersionVariantsOptions(IBaseItem item, IItemVersion version, IVersionDetails versionDetails)
		{
			this.Item = item;
			this.Version = version;
			this.VersionDetails = versionDetails;
		}
	}
}
