/*
 * Scopes the database settings store to one section of a shared table, so several components can
 * keep settings side by side. Queries see only rows whose SectionID matches the ID given at
 * construction, and new rows are created with that ID.
 */
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Connecter.Teamwork
{
	internal class HostedTeamworkComponentSharedSettingsProvider
		: HostedTeamworkInDatabaseSettingsProviderBase<SharedSettingsContext, SectionedSetting>
	{
        private readonly string mSectionID;

		public HostedTeamworkComponentSharedSettingsProvider(IHostedTeamworkWorkspace workspace, string sectionID)
			: base(workspace.ConnectionString)
		{
            mSectionID = sectionID;
		}

		protected override SharedSettingsContext CreateContext(string connectionString)
		{
			return new SharedSettingsContext(connectionString);
		}

		protected override SectionedSetting CreateSetting()
		{
			// Stamping the section here keeps rows inserted by SetStringValue inside this
			// provider's filter.
			return new SectionedSetting { SectionID = mSectionID };
		}

		protected override System.Linq.IQueryable<SectionedSetting> FilterSettings(SharedSettingsContext ctx)
		{
			// A null sectionID matches only rows with a null section, under Entity Framework's
			// null comparison rules.
			return ctx.Settings.Where(s => s.SectionID == mSectionID);
		}
	}
}
