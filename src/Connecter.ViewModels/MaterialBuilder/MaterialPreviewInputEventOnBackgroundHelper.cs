/*
 * Queues input events and actions for a material preview so they can be dispatched, in order, to
 * the viewport view model on whatever thread runs ConsumeEvents. Producers call Add, AddRange,
 * Invoke or AddAndWaitForConsumptionAsync from any thread, and all of them feed one shared queue.
 * ConsumeEvents drains that queue until Stop closes it, and it completes each event's task after
 * the event is dispatched.
 */
using System.Collections.Concurrent;
using System;

namespace Connecter.ViewModels.MaterialBuilder
{
    using System.Threading.Tasks;
    using Connecter.Services;

    internal class MaterialPreviewInputEventOnBackgroundHelper : IMaterilPreviewsInputEventHelper, IDispatcher
    {
        /// <summary>
        /// Thread-safe FIFO shared by producers and the consumer. After Stop calls CompleteAdding,
        /// any further Add call throws InvalidOperationException.
        /// </summary>
        readonly BlockingCollection<EventData> mEventsQueue;
        readonly MaterialBuilderInteractiveViewportViewModel mInteractiveViewportViewModel;

        public MaterialPreviewInputEventOnBackgroundHelper(MaterialBuilderInteractiveViewportViewModel interactiveViewportViewModel)
        {
            mEventsQueue = new BlockingCollection<EventData>();
            mInteractiveViewportViewModel = interactiveViewportViewModel;
        }

        public void Invoke(Action action)
        {
            // The action is wrapped so it goes through the same queue, which dispatches it in
            // order with the events around it rather than at once.
            Add(new InvokeActionEvent(action));
        }

        public Task AddAndWaitForConsumptionAsync(object evnt)
        {
            var taskEvent = new EventData(evnt);
            mEventsQueue.Add(taskEvent);
            // This task completes only after ConsumeEvents has dispatched the event, or when Stop
            // releases the event without dispatching it.
            return taskEvent.Task;
        }

        public void Add(object evnt)
        {
            mEventsQueue.Add(new EventData(evnt));
        }

        public void AddRange(System.Collections.Generic.IEnumerable<object> evnts)
        {
            foreach (var evnt in evnts)
            {
                Add(evnt);
            }
        }

        public void ConsumeEvents()
        {
            // Blocks while the queue is empty and ends only after CompleteAdding has run and every
            // queued item has been taken. This call therefore holds its thread until Stop.
            foreach (var eventData in mEventsQueue.GetConsumingEnumerable())
            {
                MaterialVisualizerEventDispatcher.DispatchToMaterialBuilder(mInteractiveViewportViewModel, eventData.Event);
                // Completed after dispatch returns, so a caller awaiting the task sees the event's
                // effects.
                eventData.CompleteTask();
            }
        }

        public void Stop()
        {
            mEventsQueue.CompleteAdding();
            try
            {
                // Enumerating the collection directly does not remove items. Events still queued
                // are released here without being dispatched, so their awaiters do not wait
                // forever.
                foreach (var eventData in mEventsQueue)
                {
                    eventData.CompleteTask();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    class InvokeActionEvent
    {
        Action mAction;

        public InvokeActionEvent(Action action)
        {
            mAction = action;
        }

        internal void Invoke()
        {
            mAction();
        }
    }

    class EventData
    {
        public object Event { get; private set; }

        public Task Task => mTaskCompletionSource.Task;
        readonly TaskCompletionSource<bool> mTaskCompletionSource = new TaskCompletionSource<bool>();

        public EventData(object evnt)
        {
            Event = evnt;
        }

        public void CompleteTask()
        {
            // TrySetResult makes a second completion harmless when both ConsumeEvents and Stop
            // reach the same event.
            mTaskCompletionSource.TrySetResult(true);
        }
    }
}
