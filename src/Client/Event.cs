// ReSharper disable once CheckNamespace
namespace Ralvitra.Client
{
    /// <summary>
    /// Base for events routed by EventManager: Name selects the list of processors, and Value
    /// exposes the payload untyped.
    /// </summary>
    public abstract class Event
    {
        public abstract string Name { get; }

        public Player InitiatedBy { get; protected set; }

        public bool InitiatedByMaster { get; protected set; }

        public abstract object Value { get; }
    }

    /// <summary>
    /// Stores a typed Args and returns the same object, boxed if it is a value type, through Value.
    /// </summary>
    public abstract class Event<T> : Event
    {
        public T Args { get; protected set; }

        public override object Value
        {
            get { return Args; }
        }
    }
}
