/*
 * Startup action that checks whether an AllowAnalytics setting exists. If it does not, the user is
 * asked once whether anonymous usage statistics may be sent, and the answer is stored. If it does,
 * the last saved window and panel sizes are passed to Analytics.TrackInitialUIState.
 * OrderingPriority places this action among the other exported startup actions.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Extensibility;
using Connecter.Services;

namespace Connecter.ViewModels
{
	[System.ComponentModel.Composition.Export(typeof(IStartupAction))]
	internal class AskForAnalyticsStartupAction : IStartupAction, IOrderable
	{
		public double OrderingPriority
		{
			get { return 100d; }
		}

		[System.ComponentModel.Composition.ImportingConstructor]
		public AskForAnalyticsStartupAction(IMessageDialog messageDialog, ISettingsManager settingsManager)
		{
			mMessageDialog = messageDialog;
			mSettingsManager = settingsManager;
		}

		public async Task ExecuteAsync()
		{
			var isSettingSet = mSettingsManager.SettingExists(SettingsKeys.AllowAnalytics);
			if (!isSettingSet)
				await AskUserForAnalyticsAsync();
			else
				Analytics.TrackInitialUIState(mSettingsManager.LastWindowSizeX, mSettingsManager.LastWindowSizeY, mSettingsManager.LastWindowLeftContainerSizeX, mSettingsManager.LastWindowRightContainerSizeX);
		}

		private async Task AskUserForAnalyticsAsync()
		{
			var result = await mMessageDialog.ShowQuestionAsync("Help us improve Connecter by sending\nanonymous usage statistics?");
			// Any result other than Yes stores false.
			mSettingsManager.AllowAnalytics = (result == MessageDialogResult.Yes);
		}

		private readonly IMessageDialog mMessageDialog;

		private readonly ISettingsManager mSettingsManager;
	}
}
