/*
 * Keeps a deck's contents in step across clients when elements are taken off it. Notify raises a
 * DeckPopEvent locally, then sends the deck id, the popped ids and the deck position on the
 * connection. Handle runs on the receiving side with that same table. It removes the ids from the
 * deck, moves each popped element onto the deck's position, rotation and face, clears its deck
 * link, and queues a DeckPopEvent. The private constructor leaves Instance as the only object, and
 * it serves both directions.
 */
namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using static Ralvitra.Client.Model.Events;
    using Ralvitra.Services.Model;

    /// <summary>
    /// Provides operation 'Pop from Deck'.
    /// </summary>
    internal class PopFromDeckNotification : INotificationHandler
    {
        private PopFromDeckNotification()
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

            // The (int) cast makes the element id entry required; a null or non-int value throws
            // here rather than returning.
            var deckId = (int)data[Notifications.ParameterCodes.ElementId];
            var deck = model.ElementById<Deck>(deckId);
            if (deck == null)
                return;

            // Position arrives as X, Y, Z floats, the array Notify builds; it must hold at least
            // three entries.
            var positionArray = (float[])data[Notifications.ParameterCodes.Position];
            if (positionArray != null)
                deck.State.Position = new Services.Model.Vector3(positionArray[0], positionArray[1], positionArray[2]);

            // With no ids to pop the handler stops here, but the position update above has already
            // been applied to the deck.
            var popElements = (int[])data[Notifications.ParameterCodes.ElementIds];
            if (popElements == null || popElements.Length == 0)
                return;

            var popedElements = new List<Element>(popElements.Length);

            // Rebuilds the deck array without the popped ids and keeps the order of the rest. For
            // example, {4, 7, 9} with popped {7} leaves {4, 9}; popped ids not in the deck change
            // nothing.
            deck.DeckState.Elements = 
                deck.DeckState.Elements
                .Where(e => !popElements.Contains(e))
                .ToArray();

            // Each element the model returns for the popped ids is detached from the deck (DeckId
            // null) and placed where the deck is, with the deck's rotation and bottom face.
            foreach (var popedElement in deck.Model.ElementsById(popElements))
            {
                Config.Instance.Log.Debug($"Remote deck popped. As part of deck '{deck.Id}' updating element '{popedElement.Id}' BottomFace with '{deck.State.BottomFace}' value, position with '{deck.State.Position}' value.");
                popedElement.State.DeckId = null;
                popedElement.State.Rotation = deck.State.Rotation;
                popedElement.State.Position = deck.State.Position;
                popedElement.State.BottomFace = deck.State.BottomFace;
                popedElements.Add(popedElement);
            }

            // The receiving side queues the event, while Notify uses Raise for the sender's own
            // copy.
            EventManager.Instance.Queue(new DeckPopEvent(deck, popedElements.ToArray(), player));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="deck">Target deck.</param>
        /// <param name="modelIds">Array of elements to pop.</param>
        public void Notify(Deck deck, int[] modelIds)
        {
            if (deck == null || modelIds == null || modelIds.Length == 0)
                return;
            
            // The local event comes before anything is sent and fires even when there is no
            // connection.
            EventManager.Instance.Raise(new DeckPopEvent(deck, deck.Model.ElementsById(modelIds), deck.Model.CurrentPlayer));

            if (deck.Model != null && deck.Model.Connection != null)
            {
                // Position goes out as a float array of X, Y, Z so Handle can rebuild the Vector3
                // on the other side.
                var data = new Hashtable(3)
                {
                    [Notifications.ParameterCodes.ElementId] = deck.Id,
                    [Notifications.ParameterCodes.ElementIds] = modelIds,
                    [Notifications.ParameterCodes.Position] = new[] { deck.State.Position.X, deck.State.Position.Y, deck.State.Position.Z }
                };

                // The byte value of the DeckPop code lets the receiver pick this handler.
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
                return NotificationCode.DeckPop;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly PopFromDeckNotification Instance = new PopFromDeckNotification();
    }
}
