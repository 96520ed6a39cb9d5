using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// The support button for contacting support.
    /// </summary>
    public class ContactSupportButton : Button
    {
        /// <summary>
        /// Show the feedback form.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            try
            {
                // Any failure to resolve or open the feedbacker is only logged. Logging runs on a
                // pool thread, so the click returns at once.
                var feedbacker = Composition.CompositionCore.Get<IFeedbacker>();
                feedbacker.Open();
            }
            catch (Exception exception)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(exception, "Error while opening feedbacker"));
            }
        }
    }
}
