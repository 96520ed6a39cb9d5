/*
 * Shows a message log in a non-modal viewer window owned by the application's main window; Show
 * returns at once, and each call opens a new window, while the service itself is one shared
 * exported instance.
 */
using Connecter.Components.MessageLogViewer.Views;
using Connecter.Services;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Components.MessageLogViewer
{
	[Export(typeof(IMessageLogViewerPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class MessageLogViewerPresenterService : DispatcherObjectBase<IMessageLogViewerPresenterService>, IMessageLogViewerPresenterService
	{
		[ImportingConstructor]
		public MessageLogViewerPresenterService(IDispatcherService dispatcher) : base(dispatcher) {}

		public void Show(IReadOnlyMessageLog log)
		{
			MessageLogViewerViewerWindow window = new MessageLogViewerViewerWindow(log);
			window.Owner = Application.Current.MainWindow;

			window.Show();
		}
	}
}
