/*
 * Adds elements to a deck and mirrors the change on other clients. Notify raises a DeckPushedEvent
 * locally, then sends the deck id, the ids, the deck's bottom face as the target position, and a
 * toBack flag. Handle inserts the ids at the front or back of the deck's list. It links each
 * element to the deck with the sent face and the deck's rotation, and queues a DeckPushedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Provides operation 'Push to deck'.
    /// </summary>
    internal class PushToDeckNotification : INotificationHandler
    {
        private PushToDeckNotification()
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

            // The (int) cast makes the deck id entry required; a null value throws.
            var deckId = (int)data[Notifications.ParameterCodes.ElementId];
            var deck = model.ElementById<Deck>(deckId);
            if (deck == null)
                return;
            
            var modelIds = (int[])data[Notifications.ParameterCodes.ElementIds];
            if (modelIds == null || modelIds.Length == 0)
                return;

            var pushedElements = new List<Element>(modelIds.Length);

            var targetPos = (byte)data[Notifications.ParameterCodes.TargetPos];
            // ToBack is cast to bool and must be present; Notify always includes it, false by
            // default.
            var toBack = (bool)data[Notifications.ParameterCodes.ToBack];
            
            var elements = new List<int>(deck.DeckState.Elements);
            // Because == binds tighter than ^, the flag flips the side the face would choose. Back
            // with false appends, Back with true prepends, another face with true appends, and
            // another face with false prepends.
            if(targetPos == (byte)HandSide.Back ^ toBack)
            {
                elements.AddRange(modelIds);
            }
            else
            {
                elements.InsertRange(0, modelIds);
            }

            // The array is replaced by the new list; ids already in the deck are not removed
            // first, so a repeated push lists them twice.
            deck.DeckState.Elements = elements.ToArray();
                
            foreach (var pushedElement in deck.Model.ElementsById(modelIds))
            {
                Config.Instance.Log.Debug($"Remote deck pushed. As part of deck '{deck.Id}' updating element '{pushedElement.Id}' BottomFace with '{deck.State.BottomFace}' value.");
                pushedElement.State.DeckId = deck.Id;
                // Each pushed element takes the sent face as its own BottomFace, so it lies the
                // way the deck did when sent; its position is left unchanged.
                pushedElement.State.BottomFace = targetPos;
                pushedElement.State.Rotation = deck.State.Rotation;
                pushedElements.Add(pushedElement);
            }

            EventManager.Instance.Queue(new DeckPushedEvent(deck, pushedElements.ToArray(), player));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="deck">Target deck.</param>
        /// <param name="modelIds">Array of elements to push.</param>
        public void Notify(Deck deck, int[] modelIds, bool toBack = false)
        {
            // The model is checked here because the local event below looks elements up through
            // deck.Model.
            if (deck == null || deck.Model == null || modelIds == null || modelIds.Length == 0)
                return;
            
            // Raised locally first, whether or not a connection exists.
            EventManager.Instance.Raise(new DeckPushedEvent(deck, deck.Model.ElementsById(modelIds), deck.Model.CurrentPlayer));

            if (deck.Model != null && deck.Model.Connection != null)
            {
                var data = new Hashtable(4)
                {
                    [Notifications.ParameterCodes.ElementId] = deck.Id,
                    [Notifications.ParameterCodes.ElementIds] = modelIds,
                    [Notifications.ParameterCodes.TargetPos] = deck.DeckState.BottomFace,
                    [Notifications.ParameterCodes.ToBack] = toBack
                };

                // The DeckPush code's byte value routes the message to this handler on receivers.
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
                return NotificationCode.DeckPush;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly PushToDeckNotification Instance = new PushToDeckNotification();
    }
}
