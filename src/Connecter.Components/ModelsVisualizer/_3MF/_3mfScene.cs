/*
 * Wraps one 3MF root node as an IScene, exposing it as the only root node, and holds a camera and
 * a one-entry light list. The bounding box is computed by walking the node tree. Lights stays null
 * until ChangeMainLight is called. Disposing the scene disposes the root node, which in turn
 * disposes its renderers, its children and its object.
 */
using System;
using System.Collections.Generic;
using Sybelio.Graphics;
using OpenTK;
using ILight=Connecter.Components.ModelsVisualizer.ILight;

namespace Connecter.Components.ModelsVisualizer._3MF
{
   
    /// <summary>
    /// An IScene implementation that renders a 3mf scene.
    /// </summary>
    internal class _3mfScene: IScene
    {
        #region Properties

        /// <summary>
        /// Gets the root node of the 3mf model
        /// </summary>
        public _3mfNode Model { get; private set; }

        public string Name { get; set; }

        public ICamera Camera { get; set; }

        public ILight MainLight { get; private set; }

        public IEnumerable<ISceneNode> RootNodes => new _3mfNode[]{Model};

        public IReadOnlyList<ILight> Lights { get; private set; }

        public AxisAlignedBoundingBox BoundingBox
        {
            get
            {
                // Min starts very large and max very negative, so the first transformed vertex
                // replaces both. With no vertices anywhere in the tree, the box comes back with
                // min above max.
                Vector3 min = new Vector3(1e10f, 1e10f, 1e10f);
                Vector3 max = new Vector3(-1e10f, -1e10f, -1e10f);
                foreach (var node in RootNodes)
                {
                    ComputeBoundingBox(Model, ref min, ref max);
                }
                return new AxisAlignedBoundingBox(min, max);
            }
        }

        #endregion Properties

        #region Public Methods

        public void DisableAdditionaLights()
        {
        }

        #endregion Public Methods
        /// <summary>
        /// Changes the scene main light.
        /// </summary>
        /// <param name="light">The light.</param>
        public void ChangeMainLight(ILight light)
        {
            // The light list is rebuilt as a fresh one-element array on each call, so it holds
            // only the current main light.
            MainLight = light;
            Lights = new ILight[]{MainLight};
        }

        /// <summary>
        /// Recursively folds every mesh vertex of the node and all its descendants into min and
        /// max. Each vertex is first transformed by its own node's full local-to-world matrix, so
        /// the box is in world space.
        /// </summary>
        private void ComputeBoundingBox(_3mfNode node, ref Vector3 min, ref Vector3 max)
        {
            foreach (_3mfMesh mesh in node.Meshes)
            {
                for (Int32 j = 0; j < mesh.Vertices.Count; j++)
                {
                    Vector3 vert = mesh.Vertices[j];
                    // Apply current node transformation.
                    vert = OpenTK.Matrix4Extensions.Transform(node.LocalToWorldMatrix, vert);

                    // Compute min max for each axis
                    min.X = Math.Min(min.X, vert.X);
                    min.Y = Math.Min(min.Y, vert.Y);
                    min.Z = Math.Min(min.Z, vert.Z);

                    max.X = Math.Max(max.X, vert.X);
                    max.Y = Math.Max(max.Y, vert.Y);
                    max.Z = Math.Max(max.Z, vert.Z);
                }
            }
            for (Int32 i = 0; i < node.Children.Count; ++i)
            {
                ComputeBoundingBox(node.Children[i], ref min, ref max);
            }
        }

        public _3mfScene(_3mfNode model)
        {
            Model = model;
        }

        public void Dispose()
        {
            Model.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
