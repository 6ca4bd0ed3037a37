/*
 * Announces that elements are starting to leave a seat for the table: it changes no state and only
 * notifies listeners with the element Ids and the current player's Id.
 */
using System;
using System.Linq;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class ElementsStartTransferToTableAction : IAction
	{
		private readonly Seat _fromSeat;
		private readonly Element[] _elementsToTransfer;

		public ElementsStartTransferToTableAction(Seat fromSeat, params Element[] elementsToTransfer)
		{
			if (fromSeat == null)
				throw new ArgumentNullException("fromSeat");

			_fromSeat = fromSeat;
			_elementsToTransfer = elementsToTransfer;
		}

		public ActionType Type
		{
			get { return ActionType.TableStartTransferElements; }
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

			// Stops when there is no model, no elements or no current player, since the
			// notification needs the player's Id.
			if (_fromSeat.Model.CurrentPlayer == null)
			{
				return;
			}

			int[] elementsIds = _elementsToTransfer.Select(e => e.Id).ToArray();
            ElementsStartTransferToTableNotification.Instance.Notify(_fromSeat, elementsIds, _fromSeat.Model.CurrentPlayer.Id );
		}
	}
}
