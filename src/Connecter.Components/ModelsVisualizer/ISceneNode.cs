/*
 * Disposable node in a scene tree with a parent, children, a settable local-to-parent matrix and a
 * read-only local-to-world matrix.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK;
using System;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer
{
    internal interface ISceneNode : IDisposable
    {
        #region Props
        ISceneNode Parent { get; }
        IEnumerable<ISceneNode> Children { get; }
        Matrix4 LocalToParentMatrix { get; set; }
        Matrix4 LocalToWorldMatrix { get; }
        /// <summary>
        /// The active renderer is set on its own, apart from the read-only Renderers list that
        /// AddRenderer adds to.
        /// </summary>
        ISceneNodeRenderer ActiveRenderer { get; set; }
        IReadOnlyList<ISceneNodeRenderer> Renderers { get; }
        #endregion

        #region Methods
        void AddRenderer(ISceneNodeRenderer renderer);
        void AssignSingleMaterial(IMaterial material);
        #endregion
    }
}
