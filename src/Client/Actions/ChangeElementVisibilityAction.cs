/*
 * Shows or hides an element; with forOthersOnly it only tells other parties, leaving the local
 * state unchanged. In game and demo game modes, for non-temporary elements, the notification goes
 * out before the server request. A failed request is only logged, so the local state is not rolled
 * back.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class ChangeElementVisibilityAction
    {
        private readonly Element _element;
        private readonly bool _isVisible;
        private readonly bool _forOthersOnly;

        public ChangeElementVisibilityAction(Element element, bool isVisible, bool forOthersOnly = false)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            _forOthersOnly = forOthersOnly;
            _element = element;
            _isVisible = isVisible;
        }

        public void Execute()
        {
            if (!_element.AbleInteract())
                return;

            // With forOthersOnly, the local flag and event are skipped, but the notification and
            // server update still carry the requested visibility.
            if (!_forOthersOnly)
            {
                _element.State.IsVisible = _isVisible;
                EventManager.Instance.Raise(new ElementVisibilityChangedEvent(_element));
            }

            // Outside game modes, or for temporary elements, nothing is notified or sent to the
            // server.
            if ((_element.Model.Mode == ModelMode.Game || _element.Model.Mode == ModelMode.DemoGame) && !_element.IsTemporarly)
            {
                Notify();

                var json = Config.Instance.JsonConverter;
                var values = new List<ElementPartyState>();
                values.Add(new ElementPartyState
                    {
                        GameSetupElementId = _element.Id,
                        Property = ElementProperty.IsVisible,
                        Value = json.From(_isVisible)
                    });

                var client = _element.Model.ContentId.Value.UpdateGamePartyElements(values.ToArray());
                client.OnError += ElementVisibilityChange_OnError;
                client.Execute();
            }
        }

        private void ElementVisibilityChange_OnError(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to change element visibility. Element id: '{0}'", _element.Id), client.Error);
        }

        private void Notify()
        {
            ChangeElementVisibilityNotification.Instance.Notify(_element, _isVisible);
        }
    }
}
