/*
 * Payload serialized to indented JSON in the data file written before the feedback application
 * starts.
 */
namespace Connecter.Components.Feedbacker
{
	internal class FeedbackerData
	{
		public UserInfo UserInfo
		{
			get;
			set;
		}

		public WorkspaceInfo WorkspaceInfo
		{
			get;
			set;
		}

		public string LogsDirectoryFullPath
		{
			get;
			set;
		}

		public FeedbackType FeedbackType
		{
			get;
			set;
		}

		public IntegrationInfo[] Integrations
		{
			get;
			set;
		}
	}
}
