/*
 * Keeps a repository's ItemsFilterStates in its external properties under one fixed name, so
 * reads, writes, removal and presence checks all go through that one key. Get returns the shared
 * Empty instance when nothing is saved. Set updates an existing property in place and adds one
 * only when it is missing, so there is at most one entry per repository. The ancestor and
 * descendant checks reuse the presence test, and Any stops at the first repository that has saved
 * states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public static class ItemsFiltersStatesRepositoryAttributeExtensions
    {
        private const string ItemsFiltersExternalPropertyName = "ItemsFiltersStates";

        public static ItemsFilterStates GetItemsFiltersStates(this IRepository repository)
        {
            var prop =  repository.ExternalProperties.GetByName(ItemsFiltersExternalPropertyName);
            
            if(prop == null)
            {
                return ItemsFilterStates.Empty;
            }

            // The cast assumes the property holds ItemsFilterStates; any other object type throws
            // InvalidCastException, and a stored null is returned as null.
            return (ItemsFilterStates) prop.Value;
        }

        public static void SetItemsFiltersStates(this IRepository repository, ItemsFilterStates filterStates)
        {
            var prop = repository.ExternalProperties.GetByName(ItemsFiltersExternalPropertyName);
            if(prop == null)
            {
                // Adds the property on first save; the third argument is passed as false.
                repository.ExternalProperties.Add(ItemsFiltersExternalPropertyName, filterStates, false);
            }
            else
            {
                // Replaces the value on the existing property, so no second entry is created.
                prop.Value = filterStates;
            }
        }

        public static void ClearItemsFiltersStates(this IRepository repository)
        {
            repository.ExternalProperties.Remove(ItemsFiltersExternalPropertyName);
        }

        public static bool HasItemsFiltersStates(this IRepository repository)
        {
            // Tests only that the name is present, so it is true even when the stored value is
            // null.
            return repository.ExternalProperties.Contains(ItemsFiltersExternalPropertyName);
        }

        public static bool HasParentWithSavedFiltersStates(this IRepository repository)
        {
            // Looks through Ancestors and stops at the first one with saved states.
            return repository.Ancestors().Any(p => p.HasItemsFiltersStates());
        }


        public static bool HasChildrenWithSavedFiltersStates(this IRepository repository)
        {
            // Looks through Descendants and stops at the first one with saved states.
            return repository.Descendants().Any(p => p.HasItemsFiltersStates());
        }
    }
}
