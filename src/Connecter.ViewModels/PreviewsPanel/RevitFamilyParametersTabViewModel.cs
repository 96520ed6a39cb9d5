/*
 * Lists the parameters of the Revit family currently selected in the families tab, grouped by
 * GroupName. The tab's selection status is always NotAvailabeWitHighRelevance, so MessageBus
 * messages decide when it appears. A selected message replaces the list, and shows and activates
 * the tab when a session is active and parameters exist. A deselected message clears the list and
 * hides the tab.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;
using sybelio.Collections;
using Connecter.Model;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class RevitFamilyParametersTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelRevitFamilyParametersTabViewModel
	{
		protected override string IconID
		{
			get { return "FileIconGeometry"; }
		}

		public override string ToolTip
		{
			get { return "Revit Family Properties"; }
		}

		#region View Model Public Properties

		private readonly ObservableCollectionEx<RevitParameterViewModel> mParameters;
		public ICollectionView Parameters { get { return mParametersCollectionView; } }
		private readonly ListCollectionView mParametersCollectionView;

		#endregion

		#region Public API

		public RevitFamilyParametersTabViewModel( ICurrentStateService stateService )
			: base( stateService )
		{
			mParameters = new ObservableCollectionEx<RevitParameterViewModel>();
			mParametersCollectionView = new ListCollectionView( mParameters );
			// Groups rows by each RevitParameterViewModel's GroupName property.
			mParametersCollectionView.GroupDescriptions.Add( new PropertyGroupDescription( "GroupName" ) );

			MessageBus.RegistedMessageHandler<RevitFamilySelectedMessage>( OnRevitFamilySelectedMessageHandler );
			MessageBus.RegistedMessageHandler<RevitFamilyDeselectedMessage>( OnRevitFamilyDeselectedMessageHandler );
		}

		protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
		{
			return TabViewModelStatus.NotAvailabeWitHighRelevance;
		}

		protected override void OnEndSession()
		{
			base.OnEndSession();

			ClearParameters();
		}

		#endregion

		#region Implementation

		private void ClearParameters()
		{
			mParameters.Clear();
		}

		private void ShowParameters( RevitFamilyData family )
		{
			// Outside a session nothing is added, although the handler has already cleared the
			// list.
			if( HasActiveSession == true )
			{
				foreach( var parameterInfo in family.Parameters )
				{
					mParameters.Add( new RevitParameterViewModel( parameterInfo ) );
				}
				// Shows and activates the tab only when it is hidden, so a later selection does
				// not take focus away from another tab.
				if( mParameters.Any() == true && IsAvailable == false )
				{
					ShowMe();
					ActivateMe();
				}
			}
		}

		private void OnRevitFamilySelectedMessageHandler( RevitFamilySelectedMessage message )
		{
			ClearParameters();
			ShowParameters( message.Family );
		}

		private void OnRevitFamilyDeselectedMessageHandler( RevitFamilyDeselectedMessage message )
		{
			ClearParameters();
			HideMe();
		}

		#endregion
	}
}
