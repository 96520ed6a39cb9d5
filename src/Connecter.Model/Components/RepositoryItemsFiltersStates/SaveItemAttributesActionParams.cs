/*
 * Holds the immutable inputs for one save: the target repository, whether to apply on subfolders,
 * and the filter states to serialize.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Components.RepositoryItemsFiltersStates
{
    internal class SaveItemAttributesActionParams
    {
        public Repository Repository { get; private set; }
        public bool ApplyOnSubfolders { get; private set; }
        public IEnumerable<ItemsFilterState> ItemsFiltersStates { get; private set; }

        public SaveItemAttributesActionParams(Repository repository, bool applyOnSubfolder, IEnumerable<ItemsFilterState> filterStates)
        {
            Repository = repository;
            ApplyOnSubfolders = applyOnSubfolder;
            // The sequence is stored as given, so a lazy enumerable is only evaluated when the
            // attribute is built.
            ItemsFiltersStates = filterStates;
        }
    }
}
