/*
 * Holds one color group's ID and its colors, read in document order by LoadModelAction and kept in
 * its ID-keyed map.
 */
using System.Collections.Generic;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal class ColorGroup
    {
        #region Fields

        public readonly long ID;
        public readonly List<Vector4> Colors = new List<Vector4>();

        #endregion

        #region Constructors

        public ColorGroup(long id)
        {
            this.ID = id;
        }

        #endregion
    }
}
