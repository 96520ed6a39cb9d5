/*
 * Plain holders for the chosen workflow status, identified by status name and workflow name.
 */
namespace Connecter
{
    public class WofklowsSettings
    {
        public SelectedStatusInfo SelectedStatusInfo { get; set; }
    }

    public class SelectedStatusInfo
    {
        public string StatusName { get; set; }
        public string WorkflowName { get; set; }
    }
}
