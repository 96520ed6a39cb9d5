/*
 * Workspace event carrying the Guid, name and version of an installed icons package as settable
 * strings.
 */
using System;

namespace Connecter.Teamwork
{
	public class CustomIconsPackageInstalledWorkspaceEvent : IWorkspaceEvent
	{
		public string Guid { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
	}
}
