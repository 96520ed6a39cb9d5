/*
 * Declares a disposable transaction that collects domain events and per-object changes and tracks
 * changes on transactional objects. It raises Committed or RolledBack.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface ITransaction : IDisposable
    {
        TransationType Type { get; }

        void Commit();
        void AddDomainEvent(IDomainEvent evnt);
        void AddDomainEvents(IEnumerable<IDomainEvent> events);

        void RegisterChange(ITransactionalObject obj, object change);
        void RegisterChanges(ITransactionalObject obj, IEnumerable<object> changes);
        /// <summary>
        /// TrackChanges takes an object, while StopTrackingChanges takes none.
        /// </summary>
        void TrackChanges(ITransactionalObject obj);
        void StopTrackingChanges();

        event EventHandler Committed;
        event EventHandler RolledBack;
    }
}
