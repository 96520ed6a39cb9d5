/*
 * Finds where a search string occurs in a file name, counting from the start or, for RightToLeft,
 * from the end by searching the reversed name for the reversed string; -1 means not found and an
 * unhandled direction returns 0.
 */
using System;
using System.Linq;

namespace Connecter.Components.BatchRenameAssets
{
    static class BatchRenameAssetsUtility
    {
        internal static int GetPositionOfString(string fileName, string stringToFind, Direction direction) 
        {
            int startIndex = 0;
            switch (direction) 
            {                
                case Direction.LeftToRight:
                    startIndex = fileName.IndexOf(stringToFind);
                    break;
                case Direction.RightToLeft:
                    var reversedFileName = fileName.Reverse();
                    var reversedStringToFind = stringToFind.Reverse();
                    startIndex = reversedFileName.IndexOf(reversedStringToFind);
                    break;
            }
            return startIndex;
        }

        internal static int GetPositionOfStringAfter(string fileName, string stringToFind, Direction direction) 
        {
            int startIndex = GetPositionOfString(fileName, stringToFind, direction);
            // A miss stays -1, while a hit moves past the match, so "abc_def" searched for "_"
            // left to right gives 4.
            if (startIndex > -1) 
            {
                startIndex += stringToFind.Length;
            }
            return startIndex;
        }
    }
}
