/*
 * Records which main-area panel the mouse is over in the shared UIState singleton, and saves and
 * restores the horizontal previews panel's height and layout through the message bus. The
 * settings-loaded registration asks for the last such event to be replayed, so settings published
 * before this view exists are still applied. The update message is answered by writing the current
 * layout and height into the message's settings object.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
	/// <summary>
	/// Interaction logic for MainAreaView.xaml
	/// </summary>
	public partial class MainAreaView : UserControl
	{
		public MainAreaView()
		{
			this.InitializeComponent();

			MessageBus.RegistedMessageHandler<UpdatePreviewsPanelSettingsMessage>(OnUpdatePreviewsPanelSettingsMessageHandler);
			MessageBus.RegisterEventHandler<PreviewsPanelSettingsLoaded>(OnPreviewsPanelSettingsLoadedEventHandler, EventRegistrationOptions.ReplayLastEvent);
		}

		/// <summary>
		/// Each enter/leave pair keeps its flag true only while the pointer is inside that element.
		/// </summary>
		void OnItemsGridMouseEnterEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverItemsArea = true;
		}

		void OnItemsGridMouseLeaveEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverItemsArea = false;
		}

		// The tags tree's Ctrl+A/Ctrl+F and the inter-user messages read these, as the gallery
		// reads IsMouseOverItemsArea.
		void OnRepositoriesTreeMouseEnterEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverRepositoriesPanel = true;
		}

		void OnRepositoriesTreeMouseLeaveEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverRepositoriesPanel = false;
		}

		void OnTagsTreeMouseEnterEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverTagsPanel = true;
		}

		void OnTagsTreeMouseLeaveEventHandler(object sender, MouseEventArgs e)
		{
			UIState.Instance.IsMouseOverTagsPanel = false;
		}

		void OnPreviewsPanelSettingsLoadedEventHandler(PreviewsPanelSettingsLoaded evnt)
		{
			var settings = evnt.Settings;
			// The saved height is applied as a fixed pixel height for the previews row.
			this.PreviewsPanelRow.Height = new System.Windows.GridLength(settings.HorizontalPanelHeight, System.Windows.GridUnitType.Pixel);
			
			// With no saved layout data the panel keeps its default layout, while the height is
			// still restored.
			if (settings.HorizontalPanelLayoutData != null)
			{
				this.HorizontalPreviewsPanel.RestoreLayout(settings.HorizontalPanelLayoutData);
			}
		}

		void OnUpdatePreviewsPanelSettingsMessageHandler(UpdatePreviewsPanelSettingsMessage evnt)
		{
			var layoutData = this.HorizontalPreviewsPanel.GetLayout();
			evnt.Settings.HorizontalPanelLayoutData = layoutData;

			// the reason for using HeightBeforeCoersion is because in the coersion the height might be corresed to match the MaxHeight
			evnt.Settings.HorizontalPanelHeight = this.PreviewsPanelRow.HeightBeforeCoersion.Value;
		}
	}
}
