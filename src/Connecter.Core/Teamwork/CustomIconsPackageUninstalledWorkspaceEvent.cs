/*
 * Workspace event identifying an uninstalled icons package by its Guid string.
 */
using System;

namespace Connecter.Teamwork
{
	public class CustomIconsPackageUninstalledWorkspaceEvent : IWorkspaceEvent
	{
		public string Guid { get; set; }
	}
}
