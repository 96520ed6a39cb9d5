/*
 * Declares an enumerable set of root repositories with a count and a loaded flag. Its load, add
 * and remove events each carry the affected repositories.
 */
using Connecter.Model.BusinessObjects;
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IRootRepositoriesContainer : IEnumerable<IRepository>
    {
        bool AreRootRepositoriesLoaded { get; }

        int Count { get; }

        event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesLoaded;

        event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesAdded;

        event SingleValueArgsEventHandler<IEnumerable<IRepository>> RootRepositoriesRemoved;
    }
}
