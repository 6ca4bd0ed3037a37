/*
 * Carries lock-state changes for a batch of elements. Notify sends two parallel arrays: element
 * ids and their current Locked flags. Handle walks those ids on a receiving client and applies
 * each flag that differs from the local state. It then queues one ElementLockChangedEvent naming
 * the sending player and only the elements that actually changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
    class LockChangedElementNotification : INotificationHandler
    {
        private LockChangedElementNotification() { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {

            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            // The arrays are parallel: elementLockStates[i] is the flag for elementIds[i], as
            // Notify builds them.
            int[] elementIds = (int[])data[(byte)NotificationParameterCode.ElementIds];
            bool[] elementLockStates = (bool[])data[(byte)NotificationParameterCode.ElementsLockStates];


            List<Element> elements = new List<Element>();
            int index = 0;
            foreach (int elementId in elementIds)
            {
                Element element = model.ElementById(elementId);

                bool locked = elementLockStates[index];
                index++;

                // Unknown ids and elements already in the requested state are skipped, but index
                // has already advanced, so the pairing stays aligned. For example, ids {4,7} with
                // states {true,false}, where element 4 is already locked and element 7 is locked,
                // give an event holding only element 7.
                if (element == null || 
                    element.State.Locked == locked)
                    continue;

                elements.Add(element);
                element.State.Locked = locked;
            }

            // Queued even when nothing changed, in which case the element array is empty.
            EventManager.Instance.Queue(new ElementLockChangedEvent(player, elements.ToArray()));

        }


        /// <summary>
        /// Sends each element's current State.Locked, so callers set the flags before calling. A
        /// null or empty array sends nothing.
        /// </summary>
        public void Notify(Element[] elements, Model model)
        {
            if (elements == null || elements.Length == 0)
                return;

            if (model != null && model.Connection != null)
            {
                var parameters = new Hashtable(4);
                parameters[(byte)NotificationParameterCode.ElementIds] = elements.Select(e => e.Id).ToArray();
                parameters[(byte)NotificationParameterCode.ElementsLockStates] = elements.Select(e => e.State.Locked).ToArray();

                model.Connection.Notify((byte)Notification, parameters, true);
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementLockChanged;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly LockChangedElementNotification Instance = new LockChangedElementNotification();
        #endregion
    }
}
