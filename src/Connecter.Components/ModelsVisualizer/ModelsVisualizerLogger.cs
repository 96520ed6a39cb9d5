using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// The visualizers' activity log: what their loaders and renderers record, read back as the
    /// activity history.
    /// </summary>
    internal class ModelsVisualizerLogger : ActivityLogger, IModelsVisualizerActivityHistory
    {
        public Task<IEnumerable<ProcessActivity>> GetHistoryAsync()
        {
            // A copy, so the reader gets a fixed list while the loaders go on adding.
            return Task.Run(() => (IEnumerable<ProcessActivity>)ActivityHistory.ToArray());
        }
    }
}
