/*
 * Removes a seat, but only if its hand is empty, its model has a content id and more than two
 * seats exist. In Setup mode the seat is removed locally and a seats-refreshed event is queued. In
 * other modes a server request is built and passed to the base class's Execute.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class RemoveSeatAction : SeatActionBase
	{
		public RemoveSeatAction(Seat seat)
			: base(seat)
		{
		}

		public override ActionType Type
		{
			get { return ActionType.RemoveSeat; }
		}

		public override void Execute()
		{
			if (Seat.HandSize != 0)
				return;
			
			Model model = Seat.Model;
			
			if (model == null || Seat.Model.ContentId == null)
				return;
			
			// With three seats removal goes ahead; with two it stops, so at least two seats
			// remain.
			if (model.Seats.Count() <= 2) 
				return;

			if (Seat.Model.Mode == ModelMode.Setup)
			{
				model.RemoveSeat(Seat);
				EventManager.Instance.Queue(new Model.Events.SeatsRefreshedEvent(model));
			}
			else
			{
				var webClient = ApiExtension.RemoveSeat(Seat.Model.ContentId.Value, Seat.PositionNo);
				Execute(webClient);
			}
		}

	}
}
