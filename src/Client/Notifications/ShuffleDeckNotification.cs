namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;
    using static Ralvitra.Client.Model.Events;

    /// <summary>
    /// Provides operation 'Shuffle deck'.
    /// </summary>
    internal class ShuffleDeckNotification : INotificationHandler
    {
        private ShuffleDeckNotification()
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

            var deckId = (int) data[Notifications.ParameterCodes.ElementId];
            var deck = model.ElementById<Deck>(deckId);
            if (deck == null)
                return;

            // Without an order, the local order stays and the shuffle event is still queued.
            if(data.Contains(Notifications.ParameterCodes.ElementIds))
                deck.DeckState.Elements = (int[])data[Notifications.ParameterCodes.ElementIds];

            EventManager.Instance.Queue(new DeckShuffledEvent(deck, player));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="deck">Target deck.</param>
        public void Notify(Deck deck)
        {
            if (deck == null)
                return;

            if (deck.Model != null && deck.Model.Connection != null)
            {
                var data = new Hashtable(4)
                {
                    [Notifications.ParameterCodes.ElementId] = deck.Id
                };

                // An empty or null deck sends no order. Receivers then keep their own.
                if (deck.DeckState.Elements != null && deck.DeckState.Elements.Length != 0)
                    data[Notifications.ParameterCodes.ElementIds] = deck.DeckState.Elements;

                // Unlike pop and push, no local event is raised here.
                deck.Model.Connection.Notify((byte)this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.DeckShuffled;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly ShuffleDeckNotification Instance = new ShuffleDeckNotification();
    }
}
