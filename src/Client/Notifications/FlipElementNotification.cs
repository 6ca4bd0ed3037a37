/*
 * Syncs flipping one element to a new bottom face. Notify sends the element id and its current
 * bottom face. Handle ignores messages attributed to the current player and skips an element
 * already on that face. Otherwise it sets the face, passes it on to a deck's member elements, and
 * queues a flip event.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Notifications
{
	internal class FlipElementNotification : INotificationHandler
	{
	    private const byte ElementIdKey = 10;
	    private const byte ElementFacesKey = 50;

	    private FlipElementNotification(){}

	    public static readonly FlipElementNotification Instance = new FlipElementNotification();

        public void Handle(Model model, Player player, IDictionary data)
		{
		    if (model == null || player == null) return;
		    if (data == null || data.Count == 0) return;

            // local player has already flipped this element locally in UI
            if (player == model.CurrentPlayer) return;

            var elementId = (int) data[ElementIdKey];
		    var element = model.ElementById(elementId);
            if (element == null) return;

            var bottomFace = (byte)data[ElementFacesKey];
            // An unchanged face means no state change and no event, so a repeated message queues
            // no duplicate flip event.
            if (element.State.BottomFace == bottomFace) return;

            element.State.BottomFace = bottomFace;

            // flip all elements if releated object is deck
		    if (element.Manifest.ElementType == GameElementType.Decks)
		    {
		        // The type check reads the manifest, and the cast also guards against an element
		        // whose manifest says deck but that is not a Deck instance.
		        var deck = element as Deck;
		        if (deck != null)
		        {
                    // Members take the deck's face directly, and no flip event is queued for them;
                    // the only event is the deck's.
                    foreach (var e in deck.Model.ElementsById(deck.DeckState.Elements))
                        e.State.BottomFace = bottomFace;
                }
		    }

            EventManager.Instance.Queue(new ElementFlippedEvent(element, player));
        }

        public void Notify(Element element)
        {
            if (element == null) return;

            if (element.Model != null && element.Model.Connection != null)
            {
                var list = new Hashtable(4);
                list[ElementIdKey] = element.Id;
                list[ElementFacesKey] = element.State.BottomFace;
                // Sends only, with no local state change and no event.
                element.Model.Connection.Notify((byte)Notification, list, true, true);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementFlipped; }
        }
    }
}
