/*
 * Asks the server to shuffle the seats of this table; the base class applies the returned seats
 * and players and sends a refresh notification.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class ShuffleTableSeatsAction : SeatActionBase
    {
        public ShuffleTableSeatsAction(Seat seat) : base(seat)
        {
        }

        public override ActionType Type
        {
            get { return ActionType.ShuffleSeats; }
        }

        public override void Execute()
        {
			if (Model == null || !Seat.Model.ContentId.HasValue) return;

			var webCall = Model.ContentId.Value.ShuffleTableSeats();
			Execute(webCall);
		}
	}
}
