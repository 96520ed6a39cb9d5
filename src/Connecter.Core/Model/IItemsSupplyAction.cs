/*
 * A disposable action that fills an items container through a subscription. It exposes its State
 * with matching flags, start and end events, and a DisposeIfFauled flag.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsSupplyAction : IDisposable
    {
        ItemsSupplyActionState State { get; }
        bool IsSupplying { get; }
        bool IsCancelled { get; }
        bool IsCompleted { get; }
        bool IsFaulted { get; }
        bool DisposeIfFauled { get; }

        event EventHandler SupplyStarted;
        event EventHandler SupplyEnded;

        void Initialize();
        /// <summary>
        /// Takes an ICurrentStateService, so whether the action can supply depends on the state
        /// handed in.
        /// </summary>
        bool CanSupplyItems(ICurrentStateService stateService);

        void SupplyItems(SupplySubscription<IItemsContainer> subscription);
    }
}
