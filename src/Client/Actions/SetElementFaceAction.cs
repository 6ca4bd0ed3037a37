/*
 * Execute sets the element's bottom face, raises a face-changed event and notifies. In Game or
 * DemoGame mode it also sends the new face to the server, unless the element is temporary. The
 * previous face is kept so the error handler can put it back, queue a flipped event and notify
 * again; success is only logged.
 */
using System;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class SetElementFaceAction
	{
		private readonly Element _element;
		private readonly byte _newBottomFace;
		private byte _prevBottomFace;

		public SetElementFaceAction(Element element, byte bottomFace)
		{
			if(element == null) throw new ArgumentNullException("element");

			_element = element;
			_newBottomFace = bottomFace;
		}
	
		public void Execute()
		{
			if (!_element.AbleInteract()) return;

		    // Overwritten on every Execute, so only the latest change can be undone.
		    _prevBottomFace = _element.State.BottomFace;
            _element.State.BottomFace = _newBottomFace;
            EventManager.Instance.Raise(new ElementFaceChangedEvent(_element, _element.Model.CurrentPlayer));

			Notify();

		    // In other modes, and for temporary elements, the change stays local.
		    if ((_element.Model.Mode == ModelMode.Game || _element.Model.Mode == ModelMode.DemoGame) && !_element.IsTemporarly)
		    {
                var converter = Config.Instance.JsonConverter;

                var webCall = ApiExtension.UpdateGamePartyElements(_element.Model.ContentId.Value, new[]
			    {
				    new ElementPartyState()
				    {
					    GameSetupElementId = _element.Id,
					    Property = ElementProperty.BottomFace,
					    Value = converter.From(_element.State.BottomFace)
				    }
			    });
			    webCall.OnComplete += SetElementFaceAction_OnComplete;
			    webCall.OnError += SetElementFaceAction_OnError;
			    webCall.Execute();
		    }
		}

		private void Notify()
		{
		    SetElementFaceNotification.Instance.Notify(_element);
		}

		private void SetElementFaceAction_OnComplete(object sender, EventArgs e)
		{
            Config.Instance.Log.DebugFormat("Element face successfully changed. Element: '{0}', BottomFace: '{1}'", _element.Id, _element.State.BottomFace);
		}

		private void SetElementFaceAction_OnError(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;
			Config.Instance.Log.Error(string.Format("Failed to change element face. Element: '{0}'", _element.Id), webCall.Error);

			// Restores only when the face still differs: with previous 2 and new 5, an error sets
			// it back to 2; if it is already 2, nothing is queued or notified.
			if (_element.State.BottomFace != _prevBottomFace)
			{
				_element.State.BottomFace = _prevBottomFace;
			    EventManager.Instance.Queue(new ElementFlippedEvent(_element, _element.Model.CurrentPlayer));
			    Notify();
			}
		}
	}
}
