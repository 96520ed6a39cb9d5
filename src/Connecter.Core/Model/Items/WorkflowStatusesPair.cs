/*
 * Pairs a Workflow with the statuses selected from it, as built by GetWorkflowsForStatuses.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public class WorkflowStatusesPair
	{
		public Workflow Workflow { get; private set; }
		public IEnumerable<Status> Statuses { get; private set; }

		public WorkflowStatusesPair(Workflow workflow, IEnumerable<Status> statuses)
		{
			Workflow = workflow;
			Statuses = statuses;
		}
	}
}
