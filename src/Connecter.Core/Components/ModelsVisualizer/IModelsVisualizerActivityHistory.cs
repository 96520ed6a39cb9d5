/*
 * Contract that asynchronously returns the models visualizer's recorded process activities.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IModelsVisualizerActivityHistory
    {
        Task<IEnumerable<ProcessActivity>> GetHistoryAsync();
    }
}
