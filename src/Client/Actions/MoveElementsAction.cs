/*
 * Reports a batch of moving elements: each element gets its simulation time step and an
 * element-moved event for the current player is queued, then one notification carries the whole
 * batch with the same time steps.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class MoveElementsAction
    {
        private readonly Element[] _elements;
        /// <summary>
        /// Paired with the elements by index, so entry i is the time step of element i.
        /// </summary>
        private readonly float[] _deltaTime;

        public MoveElementsAction(Element[] elements, float[] deltaTime)
        {
            if (elements == null) throw new ArgumentNullException("elements");
            _elements = elements;
            _deltaTime = deltaTime;
        }

        public void Execute()
        {
            Model model = Model.Instance;
            // Uses the model singleton rather than a model taken from the elements; an empty batch
            // sends nothing.
            if (model == null || !model.AbleInteract() || _elements.Length == 0) return;

            Player player = model.CurrentPlayer;
            for (int i = 0; i < _elements.Length; i++)
            {
                Element element = _elements[i];
                element.State.SimulationDeltaTime = _deltaTime[i];
                EventManager.Instance.Queue(new Model.Events.ElementMovedEvent(element, player));
            }
            Notify();
        }

        private void Notify()
        {
            MoveElementsNotification.Instance.Notify(_elements, _deltaTime);
        }
    }
}
