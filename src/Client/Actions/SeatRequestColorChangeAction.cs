/*
 * Queues a color change request event for the given seat; no server call or change to the seat is
 * made here, so handlers of the event decide what happens. A null seat throws at construction.
 */
using System;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
    internal class SeatRequestColorChangeAction : IAction
    {
        private readonly Seat _seat;

        public SeatRequestColorChangeAction(Seat seat)
        {
            if (seat == null) throw new ArgumentNullException("seat");
            _seat = seat;
        }

        public ActionType Type
        {
            get { return ActionType.RequestSeatColorChange; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute SeatRequestColorChangeAction");
            EventManager.Instance.Queue(new SeatRequestColorChangeEvent(_seat));
        }
    }
}
