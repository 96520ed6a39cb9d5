/*
 * Holds an immutable icon record: a string ID, an integer index and a WPF Geometry, all set once
 * in the constructor.
 */
using System.Windows.Media;

namespace Connecter
{
    public sealed class IconData
    {
        public string ID { get; }

        public int Index { get; }

        public Geometry Geometry { get; }

        public IconData(string id, int index, Geometry geometry)
        {
            ID = id; 
            Index = index; 
            Geometry = geometry;
        }
    }
}
