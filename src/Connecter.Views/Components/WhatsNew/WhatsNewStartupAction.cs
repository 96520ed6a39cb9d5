/*
 * Runs at startup as an exported IStartupAction. When the stored WhatsNewVersion setting differs
 * from 54, it saves 54 and then shows a modal WhatsNewWindow owned by the application's main
 * window, so the window does not come back until the stored value changes again.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;

namespace Connecter.Components.WhatsNew
{
    [Export(typeof (IStartupAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class WhatsNewStartupAction : IStartupAction, IOrderable
    {
        private readonly ISettingsManager mSettingsManager;

        /// <summary>
        /// Other IOrderable startup actions are ordered against this priority of 50.
        /// </summary>
        public double OrderingPriority => 50;

        [ImportingConstructor]
        public WhatsNewStartupAction(ISettingsManager settingsManager)
        {
            mSettingsManager = settingsManager;
        }

        public async Task ExecuteAsync()
        {
            ISettingsManager settingsManager = mSettingsManager;
            if (settingsManager.WhatsNewVersion == 54)
            {
                return;
            }

            // The setting is saved before the dialog opens, so it stays saved even if showing the
            // window fails.
            mSettingsManager.WhatsNewVersion = 54;
            // ShowDialog blocks until the window closes, and nothing here is awaited, so the
            // returned task finishes only then.
            CreateWhatsNewWindow().ShowDialog();
        }

        WhatsNewWindow CreateWhatsNewWindow()
        {
            WhatsNewWindow window = new WhatsNewWindow();

            var mainWindow = System.Windows.Application.Current.MainWindow;
            // If there is no main window, the dialog is shown without an owner.
            if (mainWindow != null)
            {
                window.Owner = mainWindow;
            }

            return window;
        }
    }
}
