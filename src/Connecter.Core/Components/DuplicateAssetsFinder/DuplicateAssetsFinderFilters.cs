/*
 * Defines the mode choices for the duplicate-asset filters: a minimum or maximum size bound,
 * created or modified date, name include or exclude, and an extension list, each with an Any
 * option.
 */
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.DuplicateAssetsFinder
{
    public enum DuplicateAssetsFilterBySizeMode
    {
        Any,
        Min,
        Max
    }

    public enum DuplicateAssetsFilterByDateMode
    {
        Any,
        Created,
        Modified
    }

    public enum DuplicateAssetsFilterByNameMode
    {
        Any,
        Include,
        Exclude
    }

    public enum DuplicateAssetsFilterByExtensionsMode
    {
        Any,
        Extensions
    }
}
