/*
 * Creates a deck element from a payload of element ids, a face, a position and a rotation, or
 * confirms a deck this client already created. Notify packs the payload into a Hashtable, runs
 * Handle on it locally with the current player, and then sends it over the model's connection.
 * Handle picks the deck's owner from the sender id. For another player it builds the deck through
 * AddDeck. For the current player it only maps the temporary id to the validated one through
 * ValidateLocalDeck.
 */
using System.Linq;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Notifications
{
	using System.Collections.Generic;

	public class CreateDeckNotification : INotificationHandler
	{
	    /// <summary>
	    /// Byte keys under which Notify writes each payload field and Handle reads it, so both
	    /// sides must agree. The sender id uses 21 here, where the other handlers in this folder
	    /// use 20.
	    /// </summary>
	    private const byte ElementIdKey = 10;
	    private const byte SenderPlayerIdKey = 21;
	    private const byte ElementPositionKey = 30;
	    private const byte ElementRotationKey = 40;
	    private const byte DeckFaceKey = 50;
	    private const byte DeckElementsIdsKey = 60;
	    private const byte DeckTempIdKey = 70;

	    /// <summary>
	    /// The constructor is private, so the handler is used only through the shared Instance.
	    /// </summary>
	    private CreateDeckNotification(){}
        
        public static readonly CreateDeckNotification Instance = new CreateDeckNotification();

        /// <summary>
        /// The player argument is only null-checked; the owner comes from the payload's sender id.
        /// The casts expect every key to be present with the exact boxed type that Notify writes.
        /// </summary>
        public void Handle(Model model, Player player, System.Collections.IDictionary data)
	    {
            Config.Instance.Log.Info ("CreateDeck.Handle");

	        if (model == null || player == null) return;
	        if (data == null || data.Count == 0) return;

            // Determine deck owner
	        var playerId = (int) data[SenderPlayerIdKey];
	        var deckPlayer = model.PlayerById(playerId);
	        if (deckPlayer == null) return;

	        // Both ids are read before the branch because each branch needs them. AddDeck creates
	        // the deck under the temporary id and then sets the valid one, and ValidateLocalDeck
	        // maps one to the other.
	        var elementTempId = (int) data[DeckTempIdKey];
	        var elementId = (int) data[ElementIdKey];

            // some client calls this method for the deckPlayer, that already contains this deck (it call it after validation answer)
            if (deckPlayer != model.CurrentPlayer)
            {
                Config.Instance.Log.Info("RequestCreateDeck.Handle create remote deck");

                // Position and rotation stay null unless a three-float array arrives. A null value
                // tells AddDeck to keep the element's default for that field.
                Services.Model.Vector3 position = null;
                var numbers = (float[])data[ElementPositionKey];
                if (numbers != null && numbers.Length == 3)
                    position = new Services.Model.Vector3(numbers[0], numbers[1], numbers[2]);

                Services.Model.Vector3 rotation = null;
                numbers = (float[])data[ElementRotationKey];
                if (numbers != null && numbers.Length == 3)
                    rotation = new Services.Model.Vector3(numbers[0], numbers[1], numbers[2]);

                AddDeck
                (
                    model, elementTempId, elementId,
                    (int[])data[DeckElementsIdsKey],
                    position, rotation,
                    (byte) data[DeckFaceKey],
                    deckPlayer
                );
            }
            else
            {
                model.ValidateLocalDeck(elementTempId, elementId);
            }
        }

	    /// <summary>
	    /// Builds the deck from the shared deck manifest but takes the Representation of the first
	    /// listed element, so the deck looks like that element. If the first element is unknown, a
	    /// warning is logged and no deck is created.
	    /// </summary>
	    private void AddDeck(Model model, int temporaryId, int validId, int[] elements, Services.Model.Vector3 position, Services.Model.Vector3 rotation, byte bottomFace, Player createdBy)
	    {
	        var element = model.ElementById(elements[0]);
	        if (element == null)
	        {
	            Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", elements[0]);
	            return;
	        }


	        var manifestInfo = new Services.Model.ManifestInfo
	        {
	            //building custom info for Deck element:
	            ElementId = model.DeckManifest.ElementId,
	            ElementName = model.DeckManifest.ElementName,
	            ElementType = model.DeckManifest.ElementType,
	            Sounds = model.DeckManifest.Sounds,
	            Atlases = model.DeckManifest.Atlases,
	            BoundingBox = model.DeckManifest.BoundingBox,
	            Preview = model.DeckManifest.Preview,
	            Representation = element.Manifest.Representation
	        };

            // The callback runs on the created element to set its valid id and its state. The
            // result is null when the element is not a Deck, and then the member elements are left
            // untouched.
            var deck = model.AddByResource(manifestInfo, temporaryId, createdBy,
	            deckElement =>
	            {
                    deckElement.Id = validId;

	                if (position != null)
	                    deckElement.State.Position = position;
	                if (rotation != null)
	                    deckElement.State.Rotation = rotation;

	                deckElement.State.BottomFace = bottomFace;
	            }
	            ) as Deck;

	        if (deck != null)
	        {
	            var list = new List<int>(elements.Length);
	            // Each non-temporary member is tagged with the deck id and the deck's face and
	            // added to the list; temporary members are skipped and left out. Example: ids {5,
	            // 6, 7} with 6 temporary give Elements {5, 7}.
	            for (int j = 0; j < elements.Length; j++)
	            {
	                var el = model.ElementById(elements[j]);
	                if (el.IsTemporarly) continue;
	                el.State.DeckId = deck.Id;
	                el.State.BottomFace = bottomFace;
	                list.Add(el.Id);
	            }

	            deck.DeckState.Elements = list.ToArray();
	        }
	    }
        
        /// <summary>
        /// Handle runs locally first, so the payload updates this client as well; when createdBy is
        /// the current player, that means only ValidateLocalDeck. The position, rotation and
        /// createdBy arguments must be non-null.
        /// </summary>
        public void Notify(Model model, int temporaryId, int validId, int[] elements, Services.Model.Vector3 position, Services.Model.Vector3 rotation, byte bottomFace, Player createdBy)
	    {
	        if (model == null || model.Connection == null) return;

            var list = new System.Collections.Hashtable(7);
            list[SenderPlayerIdKey] = createdBy.Id;
            list[DeckElementsIdsKey] = elements;
            list[DeckFaceKey] = bottomFace;
            list[DeckTempIdKey] = temporaryId;
            list[ElementIdKey] = validId;
            list[ElementPositionKey] = new[] { position.X, position.Y, position.Z };
            list[ElementRotationKey] = new[] { rotation.X, rotation.Y, rotation.Z };
            Handle(model, model.CurrentPlayer, list);
            model.Connection.Notify((byte)Notification, list, true, false);
        }

	    public NotificationCode Notification 
		{
			get { return NotificationCode.CreateDeck; }
		}

	}
}
