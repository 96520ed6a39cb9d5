/*
 * Shows a DCWebLoginDialog owned by the window that contains an injected context element, and
 * returns its LoginResult. The context arrives through IContextAware.InjectContext and must be set
 * before the first Show. That first call resolves the owner Window, caches it and drops the
 * context. The class is exported as a shared MEF part, so the one instance keeps that window.
 */
using Connecter.Controls;
using Connecter.Views;
using sybelio.Presentation.WPF;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Connecter.Services
{
	[Export(typeof(IDCLoginDialogPresenterService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DCWebLoginPresenterService : IDCLoginDialogPresenterService, IContextAware
	{
		protected FrameworkElement mContext;

		protected Window mParentWindow;

		protected WebLoginDialog mDialog;

		#region IDCLoginDialogPresenterService Members

		public LoginResult Show(LoginInitialStatus loginInitialStatus)
		{
			if (mParentWindow == null)
			{
				// First() throws when the context has no Window ancestor, and mContext must not be
				// null on this first call.
				mParentWindow = mContext.Ancestors<Window>().First();
				mContext = null;
			}

			InitDialog(loginInitialStatus);
			var loginResult = mDialog.ShowLoginDialog();
			// The dialog is cleared after each call, so every Show builds a new one.
			mDialog = null;

			return loginResult;
		}

		#endregion IDCLoginDialogPresenterService Members

		private void InitDialog(LoginInitialStatus loginInitialStatus)
		{
			mDialog = new DCWebLoginDialog(loginInitialStatus);
			mDialog.Owner = mParentWindow;
		}

		void IContextAware.InjectContext(object context)
		{
			mContext = (FrameworkElement)context;
		}
	}
}
