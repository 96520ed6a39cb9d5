/*
 * Supplies the code-contract class tied to IItemPreviewsMatcher through ContractClassForAttribute;
 * its single method only returns null and declares no preconditions or postconditions.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Tools
{
    // contract for the interface 
    [System.Diagnostics.Contracts.ContractClassFor(typeof(IItemPreviewsMatcher))]
    internal abstract class IItemPreviewsMatcherContract : IItemPreviewsMatcher
    {
        public Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings, IPreviewsMatchProgress progress)
        {
            return null;
        }
    }
}
