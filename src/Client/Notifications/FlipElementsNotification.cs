/*
 * Syncs flipping several elements in one message, each to its own bottom face. Notify sends the
 * ids and the faces as two arrays in the same order, using Model.Instance for the connection.
 * Handle skips messages from the current player, then pairs ids and faces by index. For each
 * element it applies the single-flip rules: an unchanged face is skipped, a deck passes its face
 * to its members, and a flip event is queued.
 */
using System;
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Notifications
{
	public class FlipElementsNotification : INotificationHandler
	{
	    private const byte ElementsIdsKey = 10;
	    private const byte ElementFacesKey = 50;

	    private FlipElementsNotification(){}

	    public static readonly FlipElementsNotification Instance = new FlipElementsNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
            if (model == null || player == null) return;
            if (data == null || data.Count == 0) return;

            // local player has already flipped this element locally in UI
            if (player == model.CurrentPlayer) return;

            var elementsIds = (int[])data[ElementsIdsKey];
            var bottomFaces = (byte[])data[ElementFacesKey];

            // Only indices present in both arrays are used, walked from the last one down to zero.
            // Example: 3 ids and 2 faces give last = 1, so index 1 and then index 0 are processed
            // and the third id is ignored. Both arrays must be non-null.
            var last = Math.Min(elementsIds.Length, bottomFaces.Length) - 1;
            for (int i = last; i >= 0; i--)
		    {
		        var element = model.ElementById(elementsIds[i]);
		        if (element == null) continue;

		        var bottomFace = bottomFaces[i];
		        // A skipped element queues no event, so the number of events equals the number of
		        // elements whose face actually changed.
		        if (element.State.BottomFace == bottomFace) continue;

		        element.State.BottomFace = bottomFace;

		        // flip all elements if releated object is deck
		        if (element.Manifest.ElementType == GameElementType.Decks)
		        {
		            var deck = element as Deck;
		            if (deck != null)
		            {
		                foreach (var e in deck.Model.ElementsById(deck.DeckState.Elements))
		                    e.State.BottomFace = bottomFace;
		            }
		        }
		        EventManager.Instance.Queue(new ElementFlippedEvent(element, player));
            }
		}

        /// <summary>
        /// A null or empty array sends nothing.
        /// </summary>
        public void Notify(Element[] elements)
        {
            if (elements == null || elements.Length == 0) return;

            var model = Model.Instance;
            if (model != null && model.Connection != null)
            {
                var list = new Hashtable(2);
                list[ElementsIdsKey] = elements.Select(e => e.Id).ToArray();
                list[ElementFacesKey] = elements.Select(e => e.State.BottomFace).ToArray();
                model.Connection.Notify((byte)Notification, list, true, true);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementsFlipped; }
        }
    }
}
