/*
 * A startup action, exported through MEF with a new instance per import, that shows the what's-new
 * dialog only while the stored WhatsNewVersion setting differs from 46. Before opening the dialog,
 * it stores 46 in that setting, so later startups skip the dialog.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;

using Connecter.Extensibility;
using Connecter.Messaging;

namespace Connecter.Views.WhatsNew
{
    [Export(typeof (IStartupAction))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WhatsNewStartupAction : IStartupAction, IOrderable
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessageMediator;

        [ImportingConstructor]
        public WhatsNewStartupAction(IMessageMediator messageMediator, ISettingsManager settingsManager)
        {
            mMessageMediator = messageMediator;
            mSettingsManager = settingsManager;
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so the returned task completes only after
        /// that.
        /// </summary>
        public async Task ExecuteAsync()
        {
            if (mSettingsManager.WhatsNewVersion == 46)
                return;

            mSettingsManager.WhatsNewVersion = 46;

            this.CreateWhatsNewWindow().ShowDialog();
        }

        private WhatsNewWindow CreateWhatsNewWindow()
        {
            WhatsNewWindow whatsNewWindow = new WhatsNewWindow();

            // The dialog gets the main window as its owner only when one exists; otherwise it
            // opens unowned.
            var owner = Application.Current.MainWindow;

            if (owner != null)
                whatsNewWindow.Owner = owner;

            return whatsNewWindow;
        }

        /// <summary>
        /// Fixed value reported to IOrderable.
        /// </summary>
        public double OrderingPriority
        {
            get
            {
                return 50;
            }
        }
    }
}
