/*
 * Walks a repository's parent chain upward, nearest parent first, yielding each lazily as it is
 * enumerated; AncestorsAndSelf puts the starting repository ahead of that sequence.
 */
namespace Connecter.Model.BusinessObjects
{
    using System.Collections.Generic;

    public static class RepositoryTreeExtensions
    {
        public static IEnumerable<Repository> Ancestors(this Repository repository)
        {
            // The walk ends at the first null Parent, so a root repository yields nothing here.
            for (var parent = repository.Parent; parent != null; parent = parent.Parent)
            {
                yield return parent;
            }
        }
        
        public static IEnumerable<Repository> AncestorsAndSelf(this Repository repository)
        {
            // Yielding the repository first means this sequence is never empty, even for a root.
            yield return repository;
            foreach (var parent in repository.Ancestors())
            {
                yield return parent;
            }
        }
    }
}
