/*
 * Key and value row for the workspace metadata table, whose ID is set only by Entity Framework.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal class WorkspaceMetadata
	{
		public long ID { get; private set; }

		public string Key { get; set; }

		public string Value { get; set; }

		private WorkspaceMetadata()
		{ }

		public WorkspaceMetadata(string key, string value)
		{
			Key = key;
			Value = value;
		}
		
	}
}
