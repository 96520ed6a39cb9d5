/*
 * Event data that carries the final LoginProcessStatus of a login process, set once in the
 * constructor.
 */
using System;

namespace Connecter.Model.Web
{
	public class LoginProcessFinishedEventArgs : EventArgs
	{
		public LoginProcessStatus Status { get; private set; }


		public LoginProcessFinishedEventArgs(LoginProcessStatus status)
		{
			Status = status;
		}
	}
}
