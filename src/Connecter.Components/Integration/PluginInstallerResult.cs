/*
 * Summarizes a whole installer run as successful, canceled or failed, with per-plugin results for
 * successful runs. Success is derived: a result counts as successful only when it is neither
 * canceled nor carrying an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
	internal class PluginInstallerResult
	{
		public static PluginInstallerResult Successful(IEnumerable<PluginInstallResult> pluginInstallResults)
		{
			return new PluginInstallerResult
			{
				PluginInstallResults = pluginInstallResults
			};
		}

		public static PluginInstallerResult Canceled()
		{
			return new PluginInstallerResult {IsCanceled = true};
		}

		internal static PluginInstallerResult Failed(Exception exception)
		{
			return new PluginInstallerResult {Exception = exception};
		}

		private PluginInstallerResult()
		{
			// Canceled and failed results keep this empty sequence, so PluginInstallResults is not
			// null for them.
			PluginInstallResults = Enumerable.Empty<PluginInstallResult>();
		}

		public bool IsCanceled { get; private set; }
		public bool IsSuccessful
		{
			get { return !IsCanceled && !HasFailed; }
		}
		public bool HasFailed
		{
			get { return Exception != null; }
		}
		public Exception Exception { get; private set; }
		public IEnumerable<PluginInstallResult> PluginInstallResults { get; private set; }
	}
}
