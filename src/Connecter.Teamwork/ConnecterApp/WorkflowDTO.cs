/*
 * Plain data holders for a workflow and its statuses, each carrying a numeric ID, a Guid, a name
 * and an ordering priority; statuses also carry a color string.
 */
using Connecter.Media;
using System;

namespace Connecter.Teamwork.ConnecterApp
{
    internal class WorkflowDTO
    {
        public long ID { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public int OrderingPriority { get; set; }
        public WorkflowStatusDTO[] Statuses { get; set; }
    }
    internal class WorkflowStatusDTO
    {
        public long ID { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int OrderingPriority { get; set; }
    }
}
