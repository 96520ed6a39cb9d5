/*
 * Sorts file format rows by their extension strings in the order NaturalSortOrder.StrCmpLogicalW
 * gives; any object that is not a FileFormatViewModel fails the cast.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    public class FileFormatsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return NaturalSortOrder.StrCmpLogicalW(((FileFormatViewModel)x).Extension.Value, ((FileFormatViewModel)y).Extension.Value);
        }
    }
}
