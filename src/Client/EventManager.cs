/*
 * Routes events by name to registered EventProcessor objects, either at once through Raise or
 * deferred through Queue and a later ProcessQueue call. The handler map and the queue each have
 * their own reader-writer lock. Those locks are held only while the collections are copied or
 * changed, never while processors run. This lets a processor subscribe, unsubscribe or queue
 * events during dispatch. One instance is created by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ralvitra.Client.Extensions;

// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public class EventManager
    {
        static EventManager()
        {
            Instance = new EventManager();
        }

        private readonly Queue<Event> _eventQueue = new Queue<Event>();
        private readonly ReaderWriterLockSlim _lockQueue = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _lockHandlers = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps each event name to its processors in subscription order. Unsubscribing can leave a
        /// name with an empty list; the key stays.
        /// </summary>
        private readonly Dictionary<string, List<EventProcessor>> _handlers = new Dictionary<string, List<EventProcessor>>();

        public EventManager()
        {
            // Instance is null only while the static constructor runs, so any later construction
            // throws.
            if (Instance != null)
                throw new ApplicationException("Event manager already initialized");
        }

        public static EventManager Instance { get; private set; }

        public bool Subscribe(EventProcessor processor, string eventName)
        {
            if (processor == null) return false;

            if (string.IsNullOrEmpty(eventName)) return false;

            using (_lockHandlers.Write())
            {
                List<EventProcessor> processors;
                if (!_handlers.TryGetValue(eventName, out processors))
                {
                    processors = new List<EventProcessor>();
                    _handlers.Add(eventName, processors);
                }

                // A processor already registered under this name is refused with false. The same
                // processor may still subscribe under other names.
                if (!processors.Contains(processor))
                {
                    processors.Add(processor);
                    return true;
                }
            }

            return false;
        }

        public bool Unsubscribe(EventProcessor processor)
        {
            if (processor == null) return false;

            using (_lockHandlers.Write())
            {
                // Removes the processor from the list of every name and returns true even when it
                // was registered nowhere.
                foreach (var handler in _handlers)
                {
                    handler.Value.Remove(processor);
                }
            }

            return true;
        }

        public bool Unsubscribe(EventProcessor processor, string eventName)
        {
            if (processor == null) return false;
            if (string.IsNullOrEmpty(eventName)) return false;

            using (_lockHandlers.Write())
            {
                List<EventProcessor> processors;
                if (_handlers.TryGetValue(eventName, out processors))
                {
                    Config.Instance.Log.DebugFormat("Event processor successfully removed. Event: '{0}' Processor: {1}", eventName, processor.GetType().Name);
                    // The result comes from List.Remove, so it is false when the processor was not
                    // registered under this name.
                    return processors.Remove(processor);
                }
            }

            return false;
        }

        public void Clear()
        {
            using (_lockHandlers.Write())
            {
                _handlers.Clear();
            }

            using (_lockQueue.Write())
            {
                _eventQueue.Clear();
            }
        }

        public bool Raise(Event evnt)
        {
            if (evnt == null) return false;

            EventProcessor[] processors = null;
            using (_lockHandlers.Read())
            {
                // An unknown name returns false. A known name whose list has become empty returns
                // true without calling anyone.
                if (!_handlers.ContainsKey(evnt.Name))
                {
                    Config.Instance.Log.DebugFormat("Event processor not found. Event: '{0}'", evnt.Name);
                    return false;
                }

                // Copying under the read lock lets processors change subscriptions during dispatch
                // without altering the list being iterated. Such changes take effect on the next
                // Raise.
                processors = _handlers[evnt.Name].ToArray();
            }

            if (processors == null) return false;

            foreach (var processor in processors)
            {
                // An exception from one processor is logged and the remaining processors still
                // run. The bool each Process returns is ignored, and Raise still returns true.
                try
                {
                    processor.Process(evnt);
                }
                catch (Exception ex)
                {
                    Config.Instance.Log.ErrorFormat("Event failed to process. Event: '{0}' Processor: '{1}' Error: {2}",
                        evnt.Name, processor.GetType().Name, ex);
                }
            }

            return true;
        }

        public bool Queue(Event evnt)
        {
            if (evnt == null) return false;

            using (_lockHandlers.Read())
            {
                // Events whose name has no entry are refused at queue time. Because the check and
                // the enqueue use separate locks, Raise checks the handlers again when the event
                // is finally dispatched.
                if (!_handlers.ContainsKey(evnt.Name)) return false;
            }

            using (_lockQueue.Write())
            {
                _eventQueue.Enqueue(evnt);
            }

            return true;
        }

        public bool ProcessQueue()
        {
            Event[] events;

            using (_lockQueue.Write())
            {
                // The queue is copied and cleared under the write lock before dispatch. Events
                // that processors queue during this pass therefore wait for the next ProcessQueue
                // call. Results from Raise are ignored, and the method always returns true.
                events = _eventQueue.ToArray();
                _eventQueue.Clear();
            }

            foreach (var evnt in events)
            {
                Raise(evnt);
            }

            return true;
        }
    }
}
