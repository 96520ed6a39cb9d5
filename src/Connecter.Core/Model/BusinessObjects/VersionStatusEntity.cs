/*
 * Records a version's current workflow status as a workflow name, a status name and a colour
 * string, together with the publisher and a UTC timestamp. ChangeTo overwrites the name, colour,
 * time and publisher in place but never WorkflowName. IsFromSameWorkflow is therefore how a Status
 * from another workflow can be told apart. CreateStatus and GetStatusDetails both rebuild an equal
 * Status from the stored fields.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model.BusinessObjects
{
    public class VersionStatusEntity
    {
        public VersionEntity Version { get; private set; }

        public long ID { get; private set; }

        public long VersionID { get; private set; }

        public VersionPublisher Publisher { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string WorkflowName { get; private set; }

        public string Name { get; private set; }

        public string Color { get; private set; }

        private VersionStatusEntity() { }
        public VersionStatusEntity(VersionEntity version, VersionPublisher publisher, string workflow, string name, string color)
        {
            Version = version;

            this.Publisher = publisher;
            this.WorkflowName = workflow;
            this.Name = name;
            this.Color = color;
            this.Timestamp = DateTime.UtcNow;
        }

        public bool IsFromSameWorkflow(Status status)
        {
            // The comparison itself lives in Status, which is given the stored workflow name.
            return status.IsFromWorkflowWithName(this.WorkflowName);
        }

        public void ChangeTo(Status status, VersionPublisher publisher)
        {
            this.Name = status.Name;
            // The colour is kept as its ToString text and turned back into a colour by
            // StringUtil.ToColor when a Status is rebuilt.
            this.Color = status.Color.ToString();
            this.Timestamp = DateTime.UtcNow;
            this.Publisher = publisher;
        }

        public Status CreateStatus()
        {
            // Each call builds a new Status object from the stored fields.
            return new Status(this.WorkflowName, this.Name, Connecter.StringUtil.ToColor(this.Color));
        }

        public Status GetStatusDetails()
        {
            // Builds a Status the same way CreateStatus does.
            return new Status(this.WorkflowName, this.Name, Connecter.StringUtil.ToColor(this.Color));
        }
    }
}
