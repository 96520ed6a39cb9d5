/*
 * Holds a repository's saved items-filter states and stores them in a Repository's
 * ExternalProperties under one fixed name. ItemsFilterStates pairs the ApplyOnChildren flag with
 * the states and offers a shared Empty instance. The extensions read, write, remove and test that
 * entry, and look for it on ancestors or descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;

namespace Connecter.Model.Repositories
{
    public class ItemsFilterStates
    {
        #region Properties

        public static ItemsFilterStates Empty { get { return mEmpty; } }

        public bool ApplyOnChildren { get; private set; }

        public IEnumerable<ItemsFilterState> States { get; private set; }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// One instance is shared by every caller of Empty.
        /// </summary>
        static readonly ItemsFilterStates mEmpty = new ItemsFilterStates(false, Enumerable.Empty<ItemsFilterState>());
            
        public ItemsFilterStates(Boolean applyOnChildren, IEnumerable<ItemsFilterState> states)
        {
            ApplyOnChildren = applyOnChildren;
            States          = states;
        }
        #endregion Constructor(s)
    }
}

namespace Connecter.Model.Repositories
{
    public static class ItemsFiltersStatesRepositoryAttributeExtensions
    {
        #region Constants

        const string ItemsFiltersExternalPropertyName   = "ItemsFiltersStates";

        #endregion Constants
        /**************************************************************************************************/

        #region Methods

        public static ItemsFilterStates GetItemsFiltersStates(this Repository repository)
        {
            var externalProperty = repository.ExternalProperties.GetByName(ItemsFiltersExternalPropertyName);

            // A repository without the entry yields Empty, not null.
            if (externalProperty == null)
                return ItemsFilterStates.Empty;

            // The stored value must be an ItemsFilterStates, or the cast throws.
            return (ItemsFilterStates)externalProperty.Value;
        }

        public static void SetItemsFiltersStates(this Repository repository, ItemsFilterStates filterStates)
        {
            var externalProperty = repository.ExternalProperties.GetByName(ItemsFiltersExternalPropertyName);

            // Adds the entry the first time and replaces its value on later calls.
            if (externalProperty == null)
                repository.ExternalProperties.Add(ItemsFiltersExternalPropertyName, filterStates);
            else
                externalProperty.Value = filterStates;
        }

        public static void ClearItemsFiltersStates(this Repository repository)
        {
            // Clears only this repository; ancestors and descendants keep their own entries.
            repository.ExternalProperties.Remove(ItemsFiltersExternalPropertyName);
        }

        public static bool HasItemsFiltersStates(this Repository repository)
        {
            return repository.ExternalProperties.Contains(ItemsFiltersExternalPropertyName);
        }

        /// <summary>
        /// Stops at the first ancestor that has saved states.
        /// </summary>
        public static bool HasParentWithSavedFiltersStates(this Repository repository)
        {
            return repository.Ancestors()
                             .Any(p => p.HasItemsFiltersStates());
        }

        public static bool HasChildrenWithSavedFiltersStates(this Repository repository)
        {
            // Cast throws if any descendant is not a Repository; Any stops at the first match.
            return (repository.Descendants().Cast<Repository>())
                             .Any(p => p.HasItemsFiltersStates());
        }
        #endregion Methods
    }
}
