/*
 * Queues a camera update event for the given seat and does nothing else; there is no server call
 * or state change here, so any work happens in the event's handlers. A null seat throws at
 * construction.
 */
using System;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
    internal class SeatRequestCameraUpdateAction : IAction
    {
        private readonly Seat _seat;

        public SeatRequestCameraUpdateAction(Seat seat)
        {
            if (seat == null) throw new ArgumentNullException("seat");
            _seat = seat;
        }

        public ActionType Type
        {
            get { return ActionType.RequestSeatCameraUpdate; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute SeatRequestCameraUpdateAction");
            EventManager.Instance.Queue(new SeatUpdateCameraEvent(_seat));
        }
    }
}
