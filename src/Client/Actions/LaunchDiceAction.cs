/*
 * Rolls a dice element to a given bottom face. It saves the previous face, applies the new one,
 * raises a dice-launched event and sends a launch notification at once. In game or demo-game mode,
 * for elements that are not temporary, it then stores the face on the server. If that request
 * fails, the saved face is restored, and a flip event and a face notification announce the revert.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class LaunchDiceAction
    {
        private readonly Element _element;
        private readonly byte _newBottomFace;
        /// <summary>
        /// Not readonly: Execute sets it and the error handler reads it to undo the change.
        /// </summary>
        private byte _prevBottomFace;

        public LaunchDiceAction(Element element, byte bottomFace)
        {
            if (element == null) throw new ArgumentNullException("element");
            _element = element;
            _newBottomFace = bottomFace;
        }

        public void Execute()
        {
            // If the element cannot be interacted with, it is left unchanged and no event or
            // request is made.
            if (!_element.AbleInteract())
                return;

            _prevBottomFace = _element.State.BottomFace;
            _element.State.BottomFace = _newBottomFace;
            EventManager.Instance.Raise(new Model.Events.DiceLaunchedEvent(_element, _element.Model.CurrentPlayer));
            Notify();
            if ((_element.Model.Mode == ModelMode.Game || _element.Model.Mode == ModelMode.DemoGame) && !_element.IsTemporarly)
            {
                var json = Config.Instance.JsonConverter;
                // Only the BottomFace property is sent, serialized with the configured JSON
                // converter.
                var webClient = _element.Model.ContentId.Value.UpdateGamePartyElements(new ElementPartyState[]
                {
                    new ElementPartyState
                    {
                        GameSetupElementId = _element.Id,
                        Property = ElementProperty.BottomFace,
                        Value = json.From(_element.State.BottomFace),
                    }
                });
                webClient.OnComplete += LaunchDice_OnComplete;
                webClient.OnError += LaunchDice_OnError;
                webClient.Execute();
            }
        }

        private void NotifyRevertFace()
        {
            SetElementFaceNotification.Instance.Notify(_element);
        }

        private void Notify()
        {
            LaunchDiceNotification.Instance.Notify(_element);
        }

        private void LaunchDice_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Dice successfully launched. Element: '{0}', BottomFace: '{1}'", _element.Id, _element.State.BottomFace);
        }

        private void LaunchDice_OnError(object sender, EventArgs e)
        {
            if (_element == null || _element.Model == null) return;
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to launch dice. Element: '{0}'", _element.Id), webClient.Error);
            // Reverts only if the face still differs; for example, a previous face of 2 and a new
            // face of 5 restores 2, while a roll to the same face raises nothing.
            if (_element.State.BottomFace != _prevBottomFace)
            {
                _element.State.BottomFace = _prevBottomFace;
                EventManager.Instance.Queue(new Model.Events.ElementFlippedEvent(_element, _element.Model.CurrentPlayer));
                NotifyRevertFace();
            }
        }
    }
}
