/*
 * Describes a workflow status as a value object identified by its workflow name and its own name,
 * both compared through ExactMatchNoCase. A status with an empty name is the workflow's "none"
 * status. Statuses can be turned into StatusDetails, which also carry the workflow's ordering
 * priority, or into StatusEnumValue entries for a WorkflowEnum, and they can be matched back
 * against those entries. Colour is kept for display and enum matching but does not take part in
 * equality.
 */
using sybelio;
using System.Collections.Generic;
using System.Linq;
using Connecter.Common;
using System.Windows.Media;

namespace Connecter.Model.BusinessObjects
{
    public class Status : ValueObject<Status>
    {
        /// <summary>
        /// Only the workflow's Name is read, so this can be called while a Workflow is still being
        /// constructed, once its Name is set.
        /// </summary>
        public static Status CreateNone(Workflow workflow)
        {
            return new Status(workflow.Name, string.Empty, Colors.Transparent);
        }

        public string WorkflowName { get; private set; }
        public string Name { get; private set; }
        public Color Color { get; private set; }

        /// <summary>
        /// True for the status built by CreateNone, whose name is empty.
        /// </summary>
        public bool IsNone => Name.IsNullOrEmpty();
        public bool IsNotNone => !IsNone;

        public Status(string workflowName, string name, Color color)
        {
            WorkflowName = workflowName;
            Name = name;
            Color = color;
        }

        public bool HasName(string name)
        {
            return Name.ExactMatchNoCase(name);
        }

        public bool IsFromWorkflowWithName(string workflowName)
        {
            return WorkflowName.ExactMatchNoCase(workflowName);
        }

        /// <summary>
        /// Compares workflow names only; the workflow's list of statuses is not consulted.
        /// </summary>
        public bool IsFromWorkflow(Workflow workflow)
        {
            return workflow.HasName(WorkflowName);
        }

        public bool IsFromSameWorkflowAs(Status status)
        {
            return status.IsFromWorkflowWithName(WorkflowName);
        }

        public StatusDetails CreateDetails(int workflowOrderingPriority)
        {
            return new StatusDetails(WorkflowName, workflowOrderingPriority, Name, Color);
        }

        public StatusEnumValue CreateEnumValue()
        {
            return new StatusEnumValue(WorkflowName, Name, Color);
        }

        /// <summary>
        /// Colour must match exactly, unlike equality. A status whose names agree but whose colour
        /// differs does not match, so GetEnumForStatus would not find it.
        /// </summary>
        public bool MatchesEnum(StatusEnumValue enumValue)
        {
            return IsFromWorkflowWithName(enumValue.WorkflowName) && HasName(enumValue.DisplayName) && Color == enumValue.Color;
        }

        /// <summary>
        /// Colour is ignored, so two statuses that differ only in colour are equal.
        /// </summary>
        protected override bool EqualsCore(Status other)
        {
            // Equality compares names without regard to case, so the hash code is computed from
            // case-normalised names.
            return IsFromSameWorkflowAs(other) &&
                   Name.ExactMatchNoCase(other.Name);
        }

        protected override int GetHashCodeCore()
        {
            // Multiplication binds tighter than ^, so this is (workflow hash × 397) XOR name hash.
            // Upper-casing both names keeps the hash equal for names that EqualsCore treats as
            // equal.
            return WorkflowName.ToUpperInvariant().GetHashCode() * 397 ^ Name.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class StatusExtensions
    {
        /// <summary>
        /// The result is materialised as an array, so later changes to the source are not reflected
        /// in it. It is empty when no status matches.
        /// </summary>
        public static IEnumerable<Status> GetStatusesForWorkflow(this IEnumerable<Status> statuses, string workflowName)
        {
            return statuses.Where(s => s.IsFromWorkflowWithName(workflowName)).ToArray();
        }
    }

    /// <summary>
    /// A plain display snapshot of a status plus the priority that CreateDetails receives from its
    /// caller; it has no equality rules of its own.
    /// </summary>
    public class StatusDetails
    {
        public string WorkflowName { get; private set; }
        public int WorkflowOrderingPriority { get; private set; }
        public string Name { get; private set; }
        public Color Color { get; private set; }

        public StatusDetails(string workflowName, int workflowOrderingPriority, string name, Color color)
        {
            WorkflowName = workflowName;
            WorkflowOrderingPriority = workflowOrderingPriority;
            Name = name;
            Color = color;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
