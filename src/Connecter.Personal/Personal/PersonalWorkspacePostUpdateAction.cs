using Connecter.Model.Personal;
using System.Threading.Tasks;

namespace Connecter.Personal
{
    /// <summary>
    /// Define a post update action to be run after an update.
    /// </summary>
    internal abstract class PersonalWorkspacePostUpdateAction
    {
        /// <summary>
        /// Runs OnRun on a thread-pool thread; exceptions surface through the returned task.
        /// </summary>
        public virtual Task RunAsync(IPersonalWorkspace workspace)
        {
            return Task.Run(() => OnRun(workspace));
        }

        /// <summary>
        /// The default does nothing, so subclasses override only the work they need.
        /// </summary>
        protected virtual void OnRun(IPersonalWorkspace workspace)
        { }
    }
}
