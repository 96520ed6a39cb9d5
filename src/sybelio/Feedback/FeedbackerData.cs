/*
 * Plain data about who sends feedback and from where: working directory, user, workspace, feedback
 * type and each integration with its log file paths. The types only hold values;
 * FeedbackMessageBuilder reads WorkspaceInfo and UserInfo and treats a null object or empty string
 * as absent.
 */
namespace sybelio.Feedback
{
    internal class FeedbackerData
    {
        public string WorkingDirectory { get; set; }
        public UserInfo UserInfo { get; set; }
        public WorkspaceInfo WorkspaceInfo { get; set; }
        public string LogsDirectoryFullPath { get; set; }
        public FeedbackType FeedbackType { get; set; }
        public IntegrationInfo[] Integrations { get; set; }
    }

    internal class WorkspaceInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    internal class UserInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    internal class IntegrationInfo
    {
        public string DisplayName { get; set; }
        public double DisplayOrderingPriority { get; set; }
        public IntegrationLogInfo[] Logs { get; set; }

        /// <summary>
        /// Anything that formats an IntegrationInfo as text shows its DisplayName, which is null
        /// when unset.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

    internal class IntegrationLogInfo
    {
        public string FileFullPath { get; set; }
    }
}
