using System;
using System.ComponentModel;

namespace Connecter.Model
{
    /// <summary>
    /// A filter in the filter panel, identified by ID and ordered through IOrderable.
    /// </summary>
    public interface IItemsFilterPlugin : IOrderable, INotifyPropertyChanged
    {
        FilterPluginType FilterPluginType { get; }

        string ID { get; }
        string DisplayName { get; }

        /// <summary>
        /// When set, the filter keeps the items it would otherwise remove.
        /// </summary>
        bool IsInverted { get; set; }

        bool IsActive { get; } 
        bool IsEnabled { get; }

        int ItemsCount { get; }

        IconConfiguration IconConfiguration { get; }

        TooltipConfiguration TooltipConfiguration { get; }

        IItemsFiltersPluginGroup Group { get; }

        /// <summary>
        /// Raised when the attached container has items ready to be filtered.
        /// </summary>
        event EventHandler ItemsAvailableForFiltering;

        void Reset();

        /// <summary>
        /// Activates the filter when it the filter is not active.
        /// </summary>
        /// <returns><c>True</c> when the filter was inactive and was activated;
        /// otherwise, <c>false.</c></returns>
        bool Activate();

        /// <summary>
        /// Deactivates the filter when it is active.
        /// </summary>
        /// <returns><c>True</c> when the filter is active and was deactivated;
        /// otherwise, <c>false.</c></returns>
        bool Deactivate();

        /// <summary>
        /// A filter counts and checks items only while it is attached to a container; detach it
        /// before attaching it to another.
        /// </summary>
        void AttachToContainer(IItemsContainer container);
        void DetachFromContainer();
    }
    }
