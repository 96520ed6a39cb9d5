/*
 * Records the outcome of installing one plugin: a status, the affected installation if known and,
 * for unexpected errors, the exception. Because the constructor is private, instances come only
 * from the static factories.
 */
using System;

namespace Connecter.Components.Integration
{
	internal class PluginInstallResult
	{
		public static PluginInstallResult Successful(PluginInstallationInfo installation)
		{
			return new PluginInstallResult(PluginInstallStatus.Successful) {Installation = installation};
		}

		/// <summary>
		/// Any exception maps to FailedWithUnexpectedError; the other overload lets callers pick a
		/// specific failure status without an exception.
		/// </summary>
		public static PluginInstallResult Failed(Exception ex, PluginInstallationInfo installation = null)
		{
			return new PluginInstallResult(PluginInstallStatus.FailedWithUnexpectedError) {Exception = ex, Installation = installation};
		}

		public static PluginInstallResult Failed(PluginInstallStatus status, PluginInstallationInfo installation = null)
		{
			return new PluginInstallResult(status) {Installation = installation};
		}

		public bool HasFailed
		{
			// Any status other than Successful counts as failed.
			get { return !IsSuccessful; }
		}

		public bool IsSuccessful
		{
			get { return Status == PluginInstallStatus.Successful; }
		}

		public Exception Exception { get; private set; }
		public PluginInstallationInfo Installation { get; private set; }
		public PluginInstallStatus Status { get; private set; }

		private PluginInstallResult(PluginInstallStatus status)
		{
			Status = status;
		}
	}
}
