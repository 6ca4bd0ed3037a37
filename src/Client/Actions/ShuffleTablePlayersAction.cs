/*
 * Asks the server to shuffle the players at this table; the base class handles the reply by
 * merging players, rebuilding seats and sending a refresh notification.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class ShuffleTablePlayersAction : SeatActionBase
    {
		public ShuffleTablePlayersAction(Seat seat) : base(seat)
        {
        }

        public override ActionType Type
        {
            get { return ActionType.ShufflePlayers; }
        }

        public override void Execute()
        {
			if (Model == null || !Seat.Model.ContentId.HasValue) return;

            var webCall = Model.ContentId.Value.ShuffleTablePlayers();
			Execute(webCall);
	    }
	}
}
