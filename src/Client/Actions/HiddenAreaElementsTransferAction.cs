/*
 * Sends a notification that elements are moving through a hidden area, carrying the model, the
 * elements' ids and the current player's id.
 */
using System;
using System.Linq;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class HiddenAreaElementsTransferAction : IAction
    {
        private readonly Model _model;
        private readonly Element[] _elementsToTransfer;

        public HiddenAreaElementsTransferAction(Model model, params Element[] elementsToTransfer)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
            _elementsToTransfer = elementsToTransfer;
        }

        public ActionType Type
        {
            get { return ActionType.HiddenAreaElementsTransfer; }
        }
        
        public void Execute()
        {
            if (_model == null) return;
            // A null or empty list sends nothing, so no notification ever goes out with an empty
            // id array.
            if (_elementsToTransfer == null || _elementsToTransfer.Length == 0) return;

            // Only ids are sent, in input order; for example, elements with ids 4 and 9 become [4,
            // 9].
            var transferElementIds = _elementsToTransfer.Select(e => e.Id).ToArray();
            HiddenAreaElementsTransferNotification.Instance.Notify(_model, transferElementIds, _model.CurrentPlayer.Id);
        }
    }
}
