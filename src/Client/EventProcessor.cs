// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    public abstract class EventProcessor
    {
        public abstract bool Process(Event e);
    }

    public abstract class EventProcessor<T> : EventProcessor
    {
        /// <summary>
        /// The cast throws InvalidCastException when the event is not an Event&lt;T&gt;.
        /// EventManager.Raise catches that and logs it as a processing failure.
        /// </summary>
        public sealed override bool Process(Event e)
        {
            return Process((Event<T>)e);
        }

        public abstract bool Process(Event<T> e);
    }
}
