/*
 * Carries the outcome of a scene load: the scene, whether it is the default scene, any warnings,
 * and the status of the custom scene load. Values are set only through the constructors, and the
 * shorter constructor supplies an empty warnings sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    class LoadSceneWithGeometryResult
    {
        #region Properties

        public IScene Scene { get; private set; }

        public bool IsDefaultScene { get; private set; }

        public IEnumerable<string> Warnings { get; private set; }

        public LoadSceneResultStatus CustomSceneLoadStatus { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Passes an empty sequence rather than null, so Warnings can be enumerated without a null
        /// check when this overload is used.
        /// </summary>
        public LoadSceneWithGeometryResult(IScene scene, bool isDefaultScene, LoadSceneResultStatus customSceneLoadStatus)
            : this(scene, isDefaultScene, Enumerable.Empty<string>(), customSceneLoadStatus)
        {
        }

        public LoadSceneWithGeometryResult(IScene scene, bool isDefaultScene, IEnumerable<string> warnings, LoadSceneResultStatus customSceneLoadStatus)
        {
            Scene = scene;
            IsDefaultScene = isDefaultScene;
            // Stored as given, so a null warnings argument stays null.
            Warnings = warnings;
            CustomSceneLoadStatus = customSceneLoadStatus;
        }

        #endregion
    }
}
