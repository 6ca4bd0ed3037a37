/*
 * Takes elements out of a seat's hand for the table: it removes them by Id from the seat, queues a
 * hand-updated event for that seat, and notifies listeners with the Ids and the current player's
 * Id.
 */
using System;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class ElementsTransferToTableAction : IAction
	{
		private readonly Seat _fromSeat;
		private readonly Element[] _elementsToTransfer;

		public ElementsTransferToTableAction(Seat fromSeat, params Element[] elementsToTransfer)
		{
			if (fromSeat == null)
				throw new ArgumentNullException("fromSeat");

			_fromSeat = fromSeat;
			_elementsToTransfer = elementsToTransfer;
		}

		public ActionType Type
		{
			get { return ActionType.TableTransferElements; }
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

			if (_fromSeat.Model.CurrentPlayer == null)
			{
				return;
			}

			int[] elementsIds = _elementsToTransfer.Select(e => e.Id).ToArray();
			// Only the seat side changes here; nothing in this method places the elements on the
			// table or saves to the game party.
			_fromSeat.RemoveElementsInternal(elementsIds);

			EventManager.Instance.Queue(new SeatHandUpdatedEvent(_fromSeat));

            ElementsTransferToTableNotification.Instance.Notify(_fromSeat, elementsIds, _fromSeat.Model.CurrentPlayer.Id);
        }
    }
}
