/*
 * Derived seat actions build a web call and hand it to Execute(IWebClient), which attaches the
 * handlers and runs the call only when the model has a content id. On a non-null reply, players
 * are merged into the model, seats are rebuilt from the reply and a seats-refreshed notification
 * is sent with the new seat list. An empty reply only logs a warning, and errors are only logged.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal abstract class SeatActionBase : IAction
    {
        protected readonly Seat Seat;
        protected readonly Model Model;

        public abstract ActionType Type { get; }
        public abstract void Execute();

        protected SeatActionBase(Seat seat)
        {
            if (seat == null) throw new ArgumentNullException("seat");
            
            Seat = seat;
            // The model is captured once from the seat; a later change of seat.Model is not seen
            // here.
            Model = seat.Model;
        }
		
		protected void Execute(IWebClient client)
        {
            if (Model == null || !Model.ContentId.HasValue) return;

			client.OnComplete += SeatAction_OnComplete;
			client.OnError += SeatAction_OnError;
			client.Execute();
		}

		private void SeatAction_OnComplete(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;

			var response = webCall.Result<ApiResponse>();
			if (response != null)
			{
				Config.Instance.Log.DebugFormat("SeatBaseAction successfully completed. Seat: '{0}'", Seat.PositionNo);

				if (Model != null)
				{
                    Model.MergePlayers(response.Players);
                    Model.InitializeSeats(response.Seats);
                    SeatsRefreshedNotification.Instance.Notify(response.Seats, Model);
				}
			}
			else Config.Instance.Log.WarnFormat("Empty response for remove seat request. Seat: '{0}'", Seat.PositionNo);
		}

		private void SeatAction_OnError(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;
			Config.Instance.Log.Error(string.Format("Failed to join seat. Seat: '{0}'", Seat.PositionNo), webCall.Error);
		}

		/// <summary>
		/// Shape of the reply read from the call; only the seats and players are used.
		/// </summary>
		private class ApiResponse
		{
			public GameTableSeat[] Seats { get; set; }
            public ApiExtension.TablePlayer[] Players { get; set; }
		}
    }
}
