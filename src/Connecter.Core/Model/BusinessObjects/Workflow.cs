/*
 * Describes a named workflow with an ordering priority and its list of statuses, as a value object
 * whose identity is the name alone. Each workflow creates its own empty-named none status, can
 * check whether a status belongs to it, and can build a WorkflowEnum from its statuses.
 */
using sybelio;
using System.Collections.Generic;
using System.Linq;
using Connecter.Common;

namespace Connecter.Model.BusinessObjects
{
    public class Workflow : ValueObject<Workflow>
    {
        public Status NoneStatus { get; private set; }
        public int OrderingPriority { get; private set; }
        public string Name { get; private set; }
        public IEnumerable<Status> Statuses { get; private set; }

        public Workflow(string name, int orderingPriority, IEnumerable<Status> statuses)
        {
            Name = name;
            Statuses = statuses;
            OrderingPriority = orderingPriority;
            // Must stay after Name is assigned, because CreateNone reads workflow.Name.
            NoneStatus = Status.CreateNone(this);
        }

        public bool ContainsStatus(Status status)
        {
            // Requires a matching workflow name and a listed status with the same name. Colour is
            // not compared, and the none status only passes if an empty-named status is in
            // Statuses.
            return status.IsFromWorkflow(this) && Statuses.Any(s => s.HasName(status.Name));
        }

        public bool HasName(string name)
        {
            return name.ExactMatchNoCase(Name);
        }

        public bool HasStatusWithName(string statusName)
        {
            return Statuses.Any(s => s.HasName(statusName));
        }

        /// <summary>
        /// The WorkflowEnum constructor puts its own none value in front of these values.
        /// </summary>
        public WorkflowEnum CreateEnum()
        {
            var values = Statuses.Select(s => s.CreateEnumValue()).ToArray();
            return new WorkflowEnum(Name, values);
        }

        /// <summary>
        /// Equality uses only the name and ignores case. Statuses and priority do not take part.
        /// The hash code is computed from the case-normalised name to match.
        /// </summary>
        protected override bool EqualsCore(Workflow other)
        {
            return Name.ExactMatchNoCase(other.Name);
        }

        protected override int GetHashCodeCore()
        {
            return Name.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
