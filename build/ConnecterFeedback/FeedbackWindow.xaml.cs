using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;

namespace sybelio.Feedback
{
    /// <summary>
    /// The report window: the headline of a crash or problem report, the user's message and
    /// e-mail, and the integration the problem came with (its version and renderer). The e-mail
    /// and integration entered last time are filled in again.
    /// </summary>
    internal partial class FeedbackWindow : Window
    {
        /// <summary>
        /// The choice for a problem with no integration: the report always names one.
        /// </summary>
        private static readonly IntegrationInfo NoIntegration = new IntegrationInfo { DisplayName = "None" };

        private readonly FeedbackerData mData;

        public FeedbackWindow(FeedbackerData data)
        {
            InitializeComponent();
            mData = data;

            bool isCrash = data.FeedbackType == FeedbackType.Crash;
            HeadlineText.Text = isCrash ? Settings.CrashHeadlineText : Settings.FeedbackHeadlineText;
            HeadlineNoteText.Text = isCrash ? Settings.CrashHeadlineNoteText : Settings.FeedbackHeadlineNoteText;
            PrivacyPolicyLink.NavigateUri = new Uri(Settings.PrivacyPolicyURL);
            CollectingInfoLink.NavigateUri = new Uri(Settings.CollectingInfoURL);

            StoredSettings stored = data.WorkingDirectory != null ? StoredSettingsProvider.TryReadSettings(data.WorkingDirectory) : null;
            EmailText.Text = stored?.UserEmail ?? data.UserInfo?.Email;

            // IntegrationInfo shows its DisplayName.
            var integrations = new[] { NoIntegration }.Concat((data.Integrations ?? new IntegrationInfo[0]).OrderBy(i => i.DisplayOrderingPriority)).ToArray();
            IntegrationsList.ItemsSource = integrations;
            var input = stored?.IntegrationUserInput;
            IntegrationsList.SelectedItem = integrations.FirstOrDefault(i => input != null && i.DisplayName == input.DisplayName) ?? NoIntegration;
            VersionText.Text = input?.Version;
            RendererText.Text = input?.Renderer;
        }

        private async void OnSendButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            SendButton.IsEnabled = false;
            StatusText.Text = "Sending the report...";
            try
            {
                var integration = new IntegrationData
                {
                    Integration = (IntegrationInfo)IntegrationsList.SelectedItem,
                    Version = VersionText.Text,
                    Renderer = RendererText.Text
                };
                await Program.SendAsync(mData, MessageText.Text, EmailText.Text, integration);
                MessageBox.Show(this, "Thank you, the report was sent.", Title);
                Close();
            }
            catch (Exception ex)
            {
                StatusText.Text = "The report could not be sent: " + ex.Message;
                SendButton.IsEnabled = true;
            }
        }

        private void OnRequestNavigateEventHandler(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
