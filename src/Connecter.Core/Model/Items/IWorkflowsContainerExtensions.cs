/*
 * Lookup helpers over an IWorkflowsContainer, enumerated as Workflow objects. They find a status's
 * workflow, group requested statuses by workflow, resolve a StatusEnumValue to a Status, and read
 * a status's ordering priority.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public static class IWorkflowsContainerExtensions
	{
		public static Workflow GetWorkflowForStatus(this IWorkflowsContainer workflowsContainer, Status status)
		{
			return workflowsContainer.FirstOrDefault(w => status.IsFromWorkflow(w));
		}

		public static IEnumerable<WorkflowStatusesPair> GetWorkflowsForStatuses(this IWorkflowsContainer workflowsContainer, IEnumerable<Status> statuses)
		{
			// Collects, for each workflow, the statuses that belong to it and are also in the
			// requested set. Workflows with no match never become keys, so they are absent from
			// the result.
			var dict = new DictionaryOfList<Workflow, Status>(false);

			foreach (var workflow in workflowsContainer)
			{
				foreach (var candidateStatus in workflow.Statuses)
				{
					if (statuses.Contains(candidateStatus))
						dict.AddOrUpdate(workflow, candidateStatus);
				}
			}

			return dict.Select(kvp => new WorkflowStatusesPair(kvp.Key, kvp.Value)).ToArray();
		}

		public static Task<IEnumerable<WorkflowStatusesPair>> GetWorkflowsForStatusesAsync(this IWorkflowsContainer workflowsContainer, IEnumerable<Status> statuses, CancellationToken cancellation)
		{
			// The token goes only to Task.Run, so it can stop the work from starting but not once
			// grouping has begun.
			return Task.Run(() => workflowsContainer.GetWorkflowsForStatuses(statuses), cancellation);
		}

		public static Status TryGetForEnum(this IWorkflowsContainer container, StatusEnumValue statusEnumValue)
		{
			// Stays null when no workflow has the given name or, for a non-None value, when no
			// status in that workflow matches the display name.
			Status result = null;

			var workflow = container.FirstOrDefault(w => w.HasName(statusEnumValue.WorkflowName));
			if(workflow != null)
			{
				if(statusEnumValue.IsNone)
				{
					result = workflow.NoneStatus;
				}
				else
				{
					result = workflow.Statuses.FirstOrDefault(s => s.HasName(statusEnumValue.DisplayName));
				}
			}

			return result;
		}

		public static IEnumerable<WorkflowEnum> CreateWorkflowEnums(this IWorkflowsContainer container)
		{
			return container.Select(w => w.CreateEnum()).ToArray();
		}

		public static int GetWorkflowOrderingPriorityForStatus(this IWorkflowsContainer container, Status status)
		{
			// int.MaxValue is returned when no workflow contains the status; otherwise the first
			// containing workflow's priority is used.
			var result = int.MaxValue;
			foreach(var workflow in container)
			{
				if(workflow.ContainsStatus(status))
				{
					result = workflow.OrderingPriority;
					break;
				}
			}

			return result;
		}
	}
}
