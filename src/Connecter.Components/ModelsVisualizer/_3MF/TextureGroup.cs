/*
 * Holds one texture group read by LoadModelAction: its ID, the ID of the texture it uses,
 * coordinates indexed by the triangle p1 to p3 attributes, and the material built for it.
 */
using System.Collections.Generic;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal class TextureGroup
    {
        #region Fields

        public readonly long ID;
        public readonly long TextureID;
        public GLMaterial Material;
        public readonly List<Vector2> TextCoords = new List<Vector2>();

        #endregion

        #region Constructors

        public TextureGroup(long id, long textureID)
        {
            this.ID = id;
            this.TextureID = textureID;
        }

        #endregion
    }
}
