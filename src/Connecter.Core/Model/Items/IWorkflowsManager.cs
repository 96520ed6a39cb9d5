/*
 * A support flag plus load and refresh calls for workflows.
 */
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IWorkflowsManager
  {
    bool SupportsWorkflows { get; }

    Task LoadWorkflowsAsync();

    Task RefreshWorkflowsAsync();
  }
}
