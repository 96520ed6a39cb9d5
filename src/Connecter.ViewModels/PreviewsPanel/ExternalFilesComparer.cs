/*
 * Orders external file view models by Name with StrCmpLogicalW, so "img2" comes before "img10".
 */
using System.Collections;

namespace Connecter.ViewModels.PreviewsPanel
{
    class ExternalFilesComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return NaturalSortOrder.StrCmpLogicalW(((ExternalFileViewModel)x).Name, ((ExternalFileViewModel)y).Name);
        }
    }
}
