using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// The support button for opening server.
    /// </summary>
    public class OpenConnecterServerPageButton : Button
    {
        /// <summary>
        /// Opens the server web page.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            try
            {
                // Failures are only logged, on a pool thread, and nothing is shown to the user.
                WindowsUtils.TryOpenUrl("https://www.vendor.example/connecter/server/");
            }
            catch (Exception exception)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(exception, "Error while opening feedbacker"));
            }
        }
    }
}
