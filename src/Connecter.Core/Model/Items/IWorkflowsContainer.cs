/*
 * Enumerable workflows with a loaded flag, a count, and load, add and remove events that each
 * carry a sequence of Workflow; unlike IEntitiesContainer it offers no Add or Remove.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IWorkflowsContainer : IEnumerable<Workflow>
  {
    bool AreWorkflowsLoaded { get; }

    int WorkflowsCount { get; }

    event SingleValueArgsEventHandler<IEnumerable<Workflow>> WorkflowsLoaded;

    event SingleValueArgsEventHandler<IEnumerable<Workflow>> WorkflowsAdded;

    event SingleValueArgsEventHandler<IEnumerable<Workflow>> WorkflowsRemoved;
  }
}
