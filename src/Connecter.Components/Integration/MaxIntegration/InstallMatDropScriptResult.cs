/*
 * Reports the outcome of a drop-script install: a stored exception means failure and no exception
 * means success, so IsSuccessful and HasFailed are always opposites.
 */
using System;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class InstallMatDropScriptResult
	{
		public Exception Exception { get; private set; }

		public static InstallMatDropScriptResult Failed(Exception ex)
		{
			return new InstallMatDropScriptResult
			{
				Exception = ex
			};
		}

		public static InstallMatDropScriptResult Successful()
		{
			return new InstallMatDropScriptResult();
		}

		public InstallMatDropScriptResult()
		{
		}

		public bool IsSuccessful
		{
			get
			{
				return this.Exception == null;
			}
		}

		public bool HasFailed
		{
			get
			{
				return this.Exception != null;
			}
		}
	}
}
