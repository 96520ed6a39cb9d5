/*
 * Sorts format rows by their extension text through NaturalSortOrder.StrCmpLogicalW; the casts
 * throw if the view holds any other item type.
 */
using System.Collections;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class FileFormatsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var fileFormatX = (FileFormatViewModel)x;
            var fileFormatY = (FileFormatViewModel)y;

            return NaturalSortOrder.StrCmpLogicalW(fileFormatX.Extension.Value, fileFormatY.Extension.Value);
        }
    }
}
