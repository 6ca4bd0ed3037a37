/*
 * Moves elements from one seat's hand to another: the local seat lists are updated first, the new
 * seat number is saved for each element when playing, listeners are notified and both seats get a
 * hand-updated event. A response handler can rebuild the seats from the server's seat list and
 * notify again, and an error handler logs the element names.
 */
using System;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;
using Ralvitra.Client.Extensions;

namespace Ralvitra.Client.Actions
{
	internal class ElementSeatTransferAction : IAction
	{
		private readonly Seat _fromSeat;
		private readonly Seat _targetSeat;
		private readonly Element[] _elementsToTransfer;

		public ElementSeatTransferAction(Seat fromSeat, Seat targetSeat, params Element[] elementsToTransfer)
		{
			if (fromSeat == null)
				throw new ArgumentNullException("fromSeat");

			if (targetSeat == null)
				throw new ArgumentNullException("targetSeat");

			_fromSeat = fromSeat;
			_targetSeat = targetSeat;
			// May be null through params; Execute then does nothing.
			_elementsToTransfer = elementsToTransfer;
		}

		public ActionType Type
		{
			get { return ActionType.SeatTransferElements; }
		}

		public void Execute()
		{
            if (_fromSeat.Model == null)
			{
				return;
			}

			if (_elementsToTransfer == null || _elementsToTransfer.Length == 0)
			{
				return;
			}

			int[] elementsIds = _elementsToTransfer.Select(e => e.Id).ToArray();

			// Removal runs before adding, so the elements leave the source hand before they appear
			// in the target.
			_fromSeat.RemoveElementsInternal(elementsIds);
			_targetSeat.AddElementsInternal(_elementsToTransfer);

			if ((_fromSeat.Model.Mode == ModelMode.Game || _fromSeat.Model.Mode == ModelMode.DemoGame) && _fromSeat.Model.ContentId.HasValue)
			{
				var converter = Config.Instance.JsonConverter;

                // One Seat entry per element, all carrying the target's PositionNo; three elements
                // give three entries, and no handlers are attached.
                _fromSeat.Model.ContentId.Value.UpdateGamePartyElements(elementsIds.Select(id => new ElementPartyState()
				{
					GameSetupElementId = id,
					Property = ElementProperty.Seat,
					Value = converter.From(_targetSeat.PositionNo),
				}).ToArray(), null).Execute();
			}

            ElementsSeatTransferNotification.Instance.Notify(_fromSeat, _targetSeat, _elementsToTransfer);

            // The source seat's event is queued first, then the target's.
            EventManager.Instance.Queue(new SeatHandUpdatedEvent(_fromSeat));
			EventManager.Instance.Queue(new SeatHandUpdatedEvent(_targetSeat));
		}

		private void ElementsTransfer_OnComplete(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;
			var response = client.Result<ApiResponse>();
			if (response != null)
			{
				Config.Instance.Log.DebugFormat("Elements successfully transfered to seat '{0}'", _targetSeat.PositionNo);
				if (_fromSeat.Model != null)
				{
					// Seats are rebuilt from the response; the lookup uses the source seat's
					// PositionNo, the notification is sent only when such a seat exists, and both
					// hand events are queued either way.
					_fromSeat.Model.InitializeSeats(response.Seats);
					Seat targetSeat = _fromSeat.Model.Seats.FirstOrDefault(s => s.PositionNo == _fromSeat.PositionNo);

					if (targetSeat != null)
                        ElementsSeatTransferNotification.Instance.Notify(_fromSeat, _targetSeat, _elementsToTransfer);
					EventManager.Instance.Queue(new SeatHandUpdatedEvent(_fromSeat));
					EventManager.Instance.Queue(new SeatHandUpdatedEvent(_targetSeat));
				}
			}
			else
			{
				Config.Instance.Log.WarnFormat("Empty response for elements transfer to seat request. From seat: '{0}'", _fromSeat.PositionNo);
			}
		}

		private void ElementsTransfer_OnError(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;
			Config.Instance.Log.Error( string.Format("Failed to transfer elements to seat. From Seat: {0} to Seat {1}. Elements {2}",
					_fromSeat.PositionNo, _targetSeat.PositionNo, String.Join( ",", _elementsToTransfer.Select(el => el.Manifest.ElementName).ToArray())), client.Error);
		}

		private class ApiResponse
		{
			/// <summary>
			/// Maps the JSON field named seats onto Seats.
			/// </summary>
			[System.Runtime.Serialization.DataMember(Name = "seats")]
			public GameTableSeat[] Seats { get; set; }

			public ApiResponse()
			{
			}
		}
	}
}
