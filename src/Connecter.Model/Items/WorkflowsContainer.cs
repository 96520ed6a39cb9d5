/*
 * Keeps one shared list of workflows as an immutable array, guarded by a lock. Each change swaps
 * in a whole new array, so an enumeration keeps working on the snapshot it started with. Load
 * replaces the contents and marks the list as loaded. Add appends, Remove takes workflows out, and
 * Clear empties the list. Each raises its matching event inside the lock, passing the workflows it
 * affected.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using sybelio;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Shared creation with both exports means importers of either type receive the same instance
    /// within a composition container.
    /// </summary>
    [Export(typeof(WorkflowsContainer))]
    [Export(typeof(IWorkflowsContainer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WorkflowsContainer : IWorkflowsContainer, IEnumerable<BusinessObjects.Workflow>
    {

        #region Properties

        public bool AreWorkflowsLoaded { get; private set; }
        public int WorkflowsCount => this.mWorkflows.Length;

        #endregion
        #region Members

        private readonly object mLock = new object();
        /// <summary>
        /// The array is never changed in place; writers only reassign this field under mLock, so
        /// readers holding an older value still see a consistent list.
        /// </summary>
        private ImmutableArray<BusinessObjects.Workflow> mWorkflows = ImmutableArray<BusinessObjects.Workflow>.Empty;

        #endregion
        #region Events

        public event SingleValueArgsEventHandler<IEnumerable<BusinessObjects.Workflow>> WorkflowsLoaded;
        public event SingleValueArgsEventHandler<IEnumerable<Model.BusinessObjects.Workflow>> WorkflowsAdded;
        public event SingleValueArgsEventHandler<IEnumerable<Model.BusinessObjects.Workflow>> WorkflowsRemoved;

        #endregion
        #region Methods

        public void Load(IEnumerable<BusinessObjects.Workflow> workflows)
        {
            lock (this.mLock)
            {
                // ToImmutableArray copies the incoming sequence, so later changes to the caller's
                // collection do not reach the container.
                this.mWorkflows = workflows.ToImmutableArray();
                this.AreWorkflowsLoaded = true;
                // Handlers run while mLock is held, so calls to Load, Add, Remove or Clear from
                // other threads wait until the handlers return.
                this.RaiseWorkflowsLoaded();
            }
        }
        public void Add(IEnumerable<BusinessObjects.Workflow> workflows)
        {
            lock (this.mLock)
            {
                // AddRange keeps order and does not skip duplicates: adding [A] to [A, B] gives
                // [A, B, A].
                this.mWorkflows = this.mWorkflows.AddRange(workflows);
                this.RaiseWorkflowsAdded(workflows);
            }
        }
        public void Remove(IEnumerable<BusinessObjects.Workflow> workflows)
        {

            lock (this.mLock)
            {
                this.mWorkflows = this.mWorkflows.RemoveRange(workflows);
                // The event reports the requested workflows as passed in, including any that were
                // not in the list.
                this.RaiseRemoveWorkflows(workflows);
            }

        }
        public void Clear()
        {
            lock (this.mLock)
            {
                // Clearing an already empty list raises no WorkflowsRemoved event.
                if (this.mWorkflows.Any())
                {
                    // The old array is kept so the event can report exactly what was removed.
                    var workflows = this.mWorkflows;
                    this.mWorkflows = ImmutableArray<BusinessObjects.Workflow>.Empty;
                    this.RaiseRemoveWorkflows(workflows);
                }
            }
        }

        public IEnumerator<BusinessObjects.Workflow> GetEnumerator()
        {
            // The array is cast to the interface, so the enumerator works on the array held at
            // this moment and is unaffected by later swaps.
            return ((IEnumerable<BusinessObjects.Workflow>)this.mWorkflows).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Helpers

        private void RaiseWorkflowsLoaded()
        {
            // WorkflowsLoaded passes the stored array rather than the caller's sequence.
            this.WorkflowsLoaded?.Invoke(this, new SingleValueEventArgs<IEnumerable<BusinessObjects.Workflow>>(this.mWorkflows));
        }
        private void RaiseWorkflowsAdded(IEnumerable<BusinessObjects.Workflow> workflows)
        {
            this.WorkflowsAdded?.Invoke(this, new SingleValueEventArgs<IEnumerable<BusinessObjects.Workflow>>(workflows));
        }
        private void RaiseRemoveWorkflows(IEnumerable<BusinessObjects.Workflow> workflows)
        {
            this.WorkflowsRemoved?.Invoke(this, new SingleValueEventArgs<IEnumerable<BusinessObjects.Workflow>>(workflows));
        }

        #endregion
    }
}
