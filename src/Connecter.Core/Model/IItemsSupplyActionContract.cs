/*
 * An abstract IItemsSupplyAction that reports a fixed idle state: State is None, every flag is
 * false, and CanSupplyItems returns false for any state service. Initialize, SupplyItems and
 * Dispose do nothing.
 */
using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.IO;

namespace Connecter.Model
{
    public abstract class IItemsSupplyActionContract
        : IItemsSupplyAction
    {
        public ItemsSupplyActionState State => ItemsSupplyActionState.None;

        public bool IsSupplying => false;

        public bool IsCancelled => false;

        public bool IsCompleted => false;

        public bool IsFaulted => false;

        public bool DisposeIfFauled => false;

        public event EventHandler SupplyStarted;
        public event EventHandler SupplyEnded;

        public void Initialize()
        {
        }

        public bool CanSupplyItems(ICurrentStateService stateService)
        {
            return false;
        }

        /// <summary>
        /// The subscription is neither read nor completed.
        /// </summary>
        public void SupplyItems(SupplySubscription<IItemsContainer> subscription)
        {
        }

        public void Dispose()
        {
        }
    }

}
