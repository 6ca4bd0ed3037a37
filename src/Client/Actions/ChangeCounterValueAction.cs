/*
 * Sets a counter to a new value optimistically: the local state changes and an event is queued at
 * once. In game and demo game modes the value is then sent to the server. A success triggers the
 * change notification, and a failure restores the previous value. In other modes the notification
 * is sent immediately.
 */
using System;
using Ralvitra.Services.Model;
using GameElements = Ralvitra.Services.Model.GameElements;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Actions
{
    internal class ChangeCounterValueAction
    {
        private readonly Counter _counter;
        private readonly int _newValue;
        /// <summary>
        /// Captured in the constructor, not in Execute, so a rollback restores the value seen when
        /// the action was created.
        /// </summary>
        private readonly int _prevValue;
        private readonly bool _animated;

        public ChangeCounterValueAction(Counter counter, int newValue, bool animated = false)
        {
            if (counter == null)
                throw new ArgumentNullException("counter");

            _counter = counter;
            _newValue = newValue;
            _prevValue = counter.CounterState.CounterValue;
            _animated = animated;
        }

        public void Execute()
        {
            if (!_counter.AbleInteract())
                return;

            // An unchanged value is skipped, except for picture counters, which apply and send it
            // again.
            if (_newValue == _prevValue && _counter.Manifest.ElementType != GameElements.GameElementType.PictureCounters)
                return;

            _counter.CounterState.CounterValue = _newValue;
            EventManager.Instance.Queue(new CounterValueChangedEvent(_counter, _counter.Model.CurrentPlayer, _animated));

            if (_counter.Model.Mode == ModelMode.Game || _counter.Model.Mode == ModelMode.DemoGame)
            {
                var json = Config.Instance.JsonConverter;
                var values = new[]
                {
                    new ElementPartyState
                    {
                        GameSetupElementId = _counter.Id,
                        Property = ElementProperty.CounterValue,
                        Value = json.From(_counter.CounterState.CounterValue)
                    }
                };
                // Only the counter value property is sent, keyed by the element id and serialised
                // with the configured JSON converter.
                var client = _counter.Model.ContentId.Value.UpdateGamePartyElements(values);
                client.OnComplete += ChangeCounter_OnComplete;
                client.OnError += ChangeCounter_OnError;
                client.Execute();
            }
            else
            {
                // client side update notification
                Notify();
            }                
        }

        private void Notify()
        {
            CounterValueChangeNotification.Instance.Notify(_counter, _animated);
        }

        private void ChangeCounter_OnComplete(object sender, EventArgs e)
        {
            Config.Instance.Log.DebugFormat("Counter values successfully saved. Element: '{0}', Value: '{1}'", _counter.Id, _counter.CounterState.CounterValue);

            Notify();
        }

        /// <summary>
        /// Nothing is restored if the state is gone or already holds the previous value. Otherwise
        /// the old value is put back and a change event is queued so views show it again. No
        /// notification is sent on this path.
        /// </summary>
        private void ChangeCounter_OnError(object sender, EventArgs e)
        {
            var client = (IWebClient)sender;
            if (_counter == null)
                return;

            Config.Instance.Log.Error(string.Format("Failed to change counter value. Element: '{0}'", _counter.Id), client.Error);

            if (_counter.CounterState == null || _counter.CounterState.CounterValue == _prevValue)
                return;

            _counter.CounterState.CounterValue = _prevValue;
            if (_counter.Model != null)
                EventManager.Instance.Queue(new CounterValueChangedEvent(_counter, _counter.Model.CurrentPlayer, _animated));
        }
    }
}
