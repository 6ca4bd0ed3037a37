/*
 * Sets or clears the locked flag on elements that share the first element's model. Each element's
 * old value is saved, the new value is applied and a lock event is raised at once. In game or
 * demo-game mode the change goes to the server and the lock notification follows a successful
 * reply; otherwise the notification goes out right away. If the server call fails, the saved
 * values are restored and a second lock event is queued.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class LockElementsAction
    {
        private readonly Element[] _elements;
        private readonly bool _newLocked;
        private Model _model;
        /// <summary>
        /// Filled in Execute and read only by the error handler to undo the change.
        /// </summary>
        private readonly Dictionary<Element, bool> _prevLocked = new Dictionary<Element, bool>();

        public LockElementsAction(bool locked, params Element[] elements)
        {
            if (elements == null) throw new ArgumentNullException("elements");
            _elements = elements;
            _newLocked = locked;
        }

        public void Execute()
        {
            if (_elements.Length == 0) return;
            // The model comes from the first element only and is used for the whole batch.
            _model = _elements[0].Model;
            if (_model == null) return;
            var elementPartyStates = new List<ElementPartyState>();
            foreach (Element element in _elements)
            {
                _prevLocked[element] = element.State.Locked;
                element.State.Locked = _newLocked;
                elementPartyStates.Add(new ElementPartyState
                {
                    GameSetupElementId = element.Id,
                    Property = ElementProperty.Locked,
                    Value = Config.Instance.JsonConverter.From(_newLocked),
                });
            }
            EventManager.Instance.Raise(new Model.Events.ElementLockChangedEvent(_model.CurrentPlayer, _elements));
            if (_model.Mode == ModelMode.Game
                || _model.Mode == ModelMode.DemoGame)
            {
                var webClient = _model.ContentId.Value.UpdateGamePartyElements(elementPartyStates.ToArray());
                webClient.OnComplete += LockElement_OnComplete;
                webClient.OnError += LockElement_OnError;
                webClient.Execute();
            }
            else
            {
                // Outside game modes no request is made, so the notification does not wait for a
                // reply.
                Notify();
            }
        }

        private void Notify()
        {
            LockChangedElementNotification.Instance.Notify(_elements, _model);
        }
        
        private void LockElement_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Element 'Locked' property successfully updated. Elements: '{0}', Locked: '{1}'",
                string.Join("'", _elements.Select(el => el.Id.ToString()).ToArray()), _newLocked);

            Notify();
        }

        private void LockElement_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            foreach (var prevLocked in _prevLocked)
            {
                Element element = prevLocked.Key;
                Config.Instance.Log.Error(string.Format("Failed to update 'Locked' element property. Element: '{0}'", element.Id), webClient.Error);
                element.State.Locked = prevLocked.Value;
            }
            // Queues a new lock event so listeners see the restored values.
            EventManager.Instance.Queue(new Model.Events.ElementLockChangedEvent(_model.CurrentPlayer, _elements));
        }
    }
}
