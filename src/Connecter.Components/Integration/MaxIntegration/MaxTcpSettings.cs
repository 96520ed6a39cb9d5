/*
 * Fixes the send timeout for the 3ds Max TCP connection at twenty seconds.
 */
using System;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal static class MaxTcpSettings
	{
		public static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(20.0);
	}
}
