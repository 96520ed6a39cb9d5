/*
 * Disposable scene with a name, a camera, a main light, a read-only light list, a bounding box and
 * root nodes.
 */
using Sybelio.Graphics;
using OpenTK;
using System;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface IScene : IDisposable
    {
        string Name { get; set; }
        ICamera Camera { get; set; }
        ILight MainLight { get; }
        IReadOnlyList<ILight> Lights { get; }
        AxisAlignedBoundingBox BoundingBox { get; }
        IEnumerable<ISceneNode> RootNodes { get; }
        /// <summary>
        /// MainLight has no setter, so it is replaced through this method.
        /// </summary>
        void ChangeMainLight(ILight light);
        void DisableAdditionaLights();
    }
}
