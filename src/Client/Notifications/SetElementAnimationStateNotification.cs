namespace Ralvitra.Client.Notifications
{
    using System.Collections;

    using static Ralvitra.Client.Model.Events;

    /// <summary>
    /// Provides operation 'SetStateAnimation'.
    /// </summary>
    internal class SetElementAnimationStateNotification : INotificationHandler
    {
        private SetElementAnimationStateNotification()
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

            int elementId = (int)data[ParameterCodes.ElementId];
            Element element = model.ElementById(elementId);

            if (element == null)
                return;

            // PlayerId is required and must be an int. When it names no known player, the sender
            // is credited.
            int playerId = (int)data[ParameterCodes.PlayerId];
            Player playerController = model.PlayerById(playerId);
            if (playerController == null) playerController = player;

            var animState = (ElementAnimationState)data[ParameterCodes.ElementAnimationState];

            EventManager.Instance.Queue(new ElementAnimationStateChangedEvent(element, animState, playerController));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="element">Target element.</param>
        /// <param name="state">New animation state of the element.</param>
        public void Notify(Element element, ElementAnimationState state)
        {
            if (element == null)
                return;

            if (element.Model != null)
            {
                // The event is queued locally even without a connection.
                EventManager.Instance.Queue(new ElementAnimationStateChangedEvent(element, state, element.Model.PlayerById(element.LastControlledPlayer)));

                if (element.Model.Connection != null)
                {
                    var data = new Hashtable(3)
                    {
                        [ParameterCodes.ElementAnimationState] = state,
                        [ParameterCodes.ElementId] = element.Id,
                        [ParameterCodes.PlayerId] = element.LastControlledPlayer
                    };

                    element.Model.Connection.Notify((byte)this.Notification, data, true);
                }
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementAnimationStateChange;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SetElementAnimationStateNotification Instance = new SetElementAnimationStateNotification();
    }
}
