/*
 * Moves the view to a seat's default camera by queuing a seat-go-to-camera event for the seat
 * given at construction; the constructor throws on a null seat.
 */
using System;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class GoToSeatCameraAction : IAction
    {
        private readonly Seat _seat;

        public GoToSeatCameraAction(Seat seat)
        {
            if (seat == null) throw new ArgumentNullException("Seat");
            _seat = seat;
        }

        public ActionType Type
        {
            get { return ActionType.GoToSeatDefaultCamera; }
        }

        public void Execute()
        {
            Config.Instance.Log.DebugFormat("Execute GoToSeatCameraAction");
            Notify();
        }

        private void Notify()
        {
            EventManager.Instance.Queue(new Model.Events.SeatGoToCameraEvent(_seat));
            
        }
    }
}
