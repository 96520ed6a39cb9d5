using System;
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Teamwork;
using Moq;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// Tools -> Web Catalog: the web catalogs dispatcher publishes WebCatalogsAvailabilityChecked
    /// once it has looked for the workspace's catalog, and the tool follows it.
    /// </summary>
    public class WebCatalogToolTests
    {
        [Fact]
        public void The_Web_Catalog_tool_stays_runnable_when_the_check_finds_an_active_catalog()
        {
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.BeginInvoke(It.IsAny<Action>())).Callback((Action a) => a());
            // Internal to the views' assembly; it holds no WPF type.
            var type = Type.GetType("Connecter.Components.WebCatogsEventsDispatcher.WebCatalogsEventsDispatcherToolPlugin, Connecter.Views", true);
            var tool = (IToolPlugin)Activator.CreateInstance(type, dispatcher.Object, new Mock<ITeamworkModuleState>().Object,
                new Mock<IWebCatalogsProgressDialogPresenterService>().Object);

            MessageBus.PublishEvent(new WebCatalogsAvailabilityChecked(true));

            Assert.Equal(PluginAvailability.Enabled, tool.Availability);
            GC.KeepAlive(tool);
        }
    }
}
