/*
 * Wraps a sequence of warning strings as a result object: the constructor stores the sequence as
 * given, and WithoutWarnings supplies an empty one.
 */
using System.Linq;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer
{
    public class LoadSceneVisualizerResult
    {
        /// <summary>
        /// Passes an empty sequence rather than null, so Warnings can be enumerated directly.
        /// </summary>
        public static LoadSceneVisualizerResult WithoutWarnings()
        {
            return new LoadSceneVisualizerResult(Enumerable.Empty<string>());
        }

        public IEnumerable<string> Warnings { get; private set; }

        public LoadSceneVisualizerResult(IEnumerable<string> warnings)
        {
            Warnings = warnings;
        }
    }
}
