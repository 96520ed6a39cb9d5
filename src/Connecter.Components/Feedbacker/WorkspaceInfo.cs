/*
 * Serialized workspace details; Name is set only for hosted Teamwork workspaces.
 */
namespace Connecter.Components.Feedbacker
{
	internal class WorkspaceInfo
	{
		public string Name
		{
			get;
			set;
		}

		public string Type
		{
			get;
			set;
		}
	}
}
