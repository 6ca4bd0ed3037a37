/*
 * Adds a seat to the seat's model. In setup mode the seat is added directly on the local model and
 * a refresh event follows; in any other mode a server request is built and handed to the base
 * class to run.
 */
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class AddSeatAction : SeatActionBase
    {
        public AddSeatAction(Seat seat)
            : base(seat)
        {
        }
        public override ActionType Type
        {
            get { return ActionType.AddSeat; }
        }

        #region Implementation of IAction

        public override void Execute()
        {
            var model = Seat.Model;
            // Both paths need the model's content id, so a model without one is left unchanged.
            if (model == null || !model.ContentId.HasValue)
                return;

            if(model.Mode == ModelMode.Setup)
            {
                model.AddNewSeat();

                EventManager.Instance.Queue(new Model.Events.SeatsRefreshedEvent(model));
            }
            else
            {
                var client = ApiExtension.AddSeat(model.ContentId.Value);
                Execute(client);
            }
        }

        #endregion
    }
}
