/*
 * Internal filter that decides whether a file qualifies for the duplicate search.
 */
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    interface IDuplicateAssetsFilter
    {
        bool IsSatisfiedBy(IFileInfo fileInfo);
    }
}
