namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;

    /// <summary>
    /// Provides operation 'Remove element'.
    /// </summary>
    internal class RemoveElementNotification : INotificationHandler
    {
        private RemoveElementNotification()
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

            var modelId = (int) data[Notifications.ParameterCodes.ElementId];
            var element = model.ElementById(modelId);
            if (element == null)
                return;

            // PlayerId is optional. When absent, the element is removed with no selection holder.
            int? holderPlayerId = null;
            if (data.Contains(Notifications.ParameterCodes.PlayerId))
                holderPlayerId = (int)data[Notifications.ParameterCodes.PlayerId];

            // The holder is set before removal, so the element carries it while it is being
            // removed.
            element.SelectedBy = holderPlayerId;

            model.RemoveElementInternal(element);
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="element">Target element.</param>
        public void Notify(Element element)
        {
            if (element == null)
                return;

            if (element.Model != null && element.Model.Connection != null)
            {
                var data = new Hashtable(4)
                {
                    [Notifications.ParameterCodes.ElementId] = element.Id
                };

                // The key is sent only for a selected element. Receivers read its absence as no
                // holder.
                if (element.SelectedBy != null)
                    data[Notifications.ParameterCodes.PlayerId] = element.SelectedBy.Value;

                element.Model.Connection.Notify((byte)this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementRemoved;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly RemoveElementNotification Instance = new RemoveElementNotification();
    }
}
