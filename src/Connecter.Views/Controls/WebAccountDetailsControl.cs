using System.Windows.Controls;
using Connecter.Composition;

namespace Connecter.Controls
{
    /// <summary>
    /// Base of the web account details views: shows the store account through the shared view
    /// model exported as "WebAccountsViewModel" (sign-in state, account name, sign in/out/up
    /// commands, connection problem), which it takes as its data context.
    /// </summary>
    public class WebAccountDetailsControl : UserControl
    {
        public WebAccountDetailsControl()
        {
            ViewModelLocator.SetViewModel(this, "WebAccountsViewModel");
        }
    }
}
