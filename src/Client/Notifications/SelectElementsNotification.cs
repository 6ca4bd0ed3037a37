/*
 * Shares which player has selected which elements. Notify takes the model from Model.Instance and
 * sends two parallel arrays: element ids, and the selecting player's id with 0 for none. Handle
 * applies each pair. It skips unknown elements, pairs that change nothing, and elements controlled
 * by a different player, and queues an ElementSelectionChangedEvent for each change it applies.
 */
namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;
    using System.Linq;

    using static Ralvitra.Client.Model.Events;

    /// <summary>
    /// Provides operation 'Select element'.
    /// </summary>
    internal class SelectElementsNotification : INotificationHandler
    {
        private SelectElementsNotification()
        {
        }

        /// <summary>
        /// Handles the notification from backend.
        /// </summary>
        /// <param name="model">Contains all current objects.</param>
        /// <param name="player">Sender of notification.</param>
        /// <param name="data">Dictionary of parameters.</param>
        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            // Both arrays are required; here the ElementId entry holds an array of ids, not a
            // single id.
            var modelIds = (int[])data[ParameterCodes.ElementId];
            var playerIds = (int[])data[ParameterCodes.PlayerId];

            // Walks backward over the shorter length, so extra entries in the longer array are
            // ignored. With 3 element ids and 2 player ids, indexes 1 then 0 are used.
            for (var i = Math.Min(modelIds.Length, playerIds.Length) - 1; i >= 0; --i)
            {
                var element = model.ElementById(modelIds[i]);

                if (element == null)
                    continue;

                // 0 stands for no selection.
                int? playerId = playerIds[i] == 0 ? (int?)null : playerIds[i];

                // Skips the pair when the selection already matches, or when another player
                // controls the element. Clearing (null) is refused too while anyone controls it.
                if (element.SelectedBy == playerId || element.ControlledBy != null && element.ControlledBy != playerId)
                    continue;

                element.SelectedBy = playerId;

                EventManager.Instance.Queue(new ElementSelectionChangedEvent(element, player));
            }
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="elements">Target elements.</param>
        public void Notify(Element[] elements)
        {
            if (elements == null || elements.Length == 0)
                return;

            // The shared Model.Instance is used rather than the elements' own model.
            var model = Model.Instance;
            if (model != null && model.Connection != null)
            {
                var data = new Hashtable(2)
                {
                    [ParameterCodes.ElementId] = elements.Select(e => e.Id).ToArray(),
                    [ParameterCodes.PlayerId] = elements.Select(e => !e.SelectedBy.HasValue ? 0 : e.SelectedBy.Value).ToArray()
                };

                model.Connection.Notify((byte)this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementsSelected;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SelectElementsNotification Instance = new SelectElementsNotification();
    }
}
