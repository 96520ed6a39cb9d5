using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Teamwork;
using Connecter.Teamwork.DataAccess;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The hosted (PostgreSQL) workspace pieces that run without a server: the data providers the
    /// PostgreSQL data access factory serves, the schema template a new workspace is made from, and
    /// the workspace's identity.
    /// </summary>
    public class HostedWorkspaceTests
    {
        /// <summary>
        /// Every contract a registry type exports is served by the factory's own container as
        /// that type (a contract exported twice in the registry, or a provider missing from it,
        /// fails here).
        /// </summary>
        [Fact]
        public void TheFactoryServesEveryRegisteredProviderUnderEachContractItExports()
        {
            var factory = new PostgreSqlTeamworkDataAccessFactory(null);
            var create = typeof(PostgreSqlTeamworkDataAccessFactory).GetMethod("CreateDataProvider");

            var types = PostgreSqlDataProvidersTypeRegistry.Types;
            Assert.Contains(typeof(Connecter.Teamwork.DataAccess.HostedWorkspace.ItemFeedbackContextsDataProvider), types);
            foreach (var type in types)
            {
                foreach (var contract in type.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().Select(e => e.ContractType))
                {
                    var provider = create.MakeGenericMethod(contract).Invoke(factory, new object[] { OperationType.Query });
                    Assert.IsType(type, provider);
                }
            }
        }

        /// <summary>
        /// The template goes through string.Format with the database name, as the initializer
        /// passes it, and creates the tables the program's own SQL reads and the notification the
        /// events monitor listens for.
        /// </summary>
        [Fact]
        public void TheWorkspaceTemplateCreatesTheTablesTheProgramQueries()
        {
            var sql = string.Format(Connecter.Teamwork.Core.Properties.Resources.CreateNewTeamworkWorkspaceSqlTemplate, "workspace1").ToLowerInvariant();

            foreach (var table in new[] { "workspacemetadata", "locks", "usersettings", "itemattributes", "repositoryattributes", "tagattributes",
                "items_tags", "items", "previews", "workspaceevents", "itemversionvariants", "itemfeedbackcontexts", "itemversionfeedbackcontexts" })
            {
                Assert.Contains("create table " + table + "\n", sql.Replace("if not exists ", "").Replace("\r", ""));
            }
            Assert.Contains("pg_notify('workspace_event_insrted_event'", sql);
        }

        /// <summary>
        /// Two workspaces on the same server and database are equal whatever their ID or login
        /// object, so a hashed set finds the one through the other.
        /// </summary>
        [Fact]
        public void AWorkspaceOnTheSameDatabaseIsFoundInAHashedSet()
        {
            var settings = new Mock<IWorkspaceSettingsProvider>().Object;
            var path = DirectoryPath.Create(Path.GetTempPath());
            var listed = new HostedTeamworkWorkspace(new TeamworkServerLoginCredentials("db.example", 5432, "studio", null, false), settings, 3, Guid.NewGuid().ToString(), "studio_db", "Studio", path);
            var opened = new HostedTeamworkWorkspace(new TeamworkServerLoginCredentials("db.example", 5432, "studio", null, false), settings, 4, Guid.NewGuid().ToString(), "studio_db", "Studio", path);

            var workspaces = new HashSet<IWorkspace> { listed };

            Assert.Equal<IWorkspace>(listed, opened);
            Assert.Contains(opened, workspaces);
        }
    }
}
