using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Connecter.Extensibility;
using Xunit;

namespace Connecter.Tests.App
{
    /// <summary>
    /// What the start on a fresh machine runs. Parts are read from a catalog of their own type
    /// only (no part is created, no WPF type touched).
    /// </summary>
    public class StartAuditTests
    {
        /// <summary>
        /// The start runs CompositionCore.GetMany&lt;IStartupAction&gt;(): on the first run the
        /// analytics question (StartupActionPriorities.AskForAnalytics) is among them.
        /// </summary>
        [Fact]
        public void The_analytics_question_is_a_startup_action_the_start_finds()
        {
            var part = new TypeCatalog(typeof(Connecter.ViewModels.AskForAnalyticsStartupAction)).Parts.Single();

            Assert.Contains(part.ExportDefinitions, e => e.ContractName == AttributedModelServices.GetContractName(typeof(IStartupAction)));
        }
    }
}
