/*
 * Sends and receives the creation of a game element. Notify packs the element id, manifest id,
 * type, position and rotation into a hashtable, and for decks it also adds the member ids and
 * bottom face. Handle reads the same keys back and calls the model's internal add methods. Element
 * types outside the listed cases are neither sent nor created.
 */
using System.Collections;

using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;


namespace Ralvitra.Client.Notifications
{
	class AddElementNotification : INotificationHandler
	{
		public static readonly AddElementNotification Instance = new AddElementNotification();

		private AddElementNotification() { }

		public void Handle(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			// These are unboxing casts, so a missing entry or one of another type makes them throw
			// rather than return a default.
			int id = (int)data[NotificationParams.ElementId];
			long manifestId = (long)data[NotificationParams.ManifestId];
			GameElementType type = (GameElementType)(int)data[NotificationParams.ElementType];

			// A vector is built only from an array of exactly three floats, so {1,0,2} becomes
			// Vector3(1,0,2). A missing array or a two-element array leaves the vector null.
			Vector3 position = null;
			float[] arr = (float[])data[NotificationParams.Position];
			if (arr != null && arr.Length == 3)
				position = new Vector3(arr[0], arr[1], arr[2]);

			Vector3 rotation = null;
			arr = (float[])data[NotificationParams.Rotation];
			if (arr != null && arr.Length == 3)
				rotation = new Vector3(arr[0], arr[1], arr[2]);

			switch (type)
			{
				case GameElementType.Cards:
				case GameElementType.Tiles:
				case GameElementType.Tokens:
				case GameElementType.Boards:
				case GameElementType.GamePieces:
				case GameElementType.Dice:				
				case GameElementType.Counters:
					model.AddElementInternal(id, manifestId, position, rotation, false, false);
					break;
				case GameElementType.Decks:
					// Only decks carry member ids and a bottom face, matching what Notify adds in
					// its Decks case; the sending player is passed through.
					model.AddDeckInternal(id, (int[])data[NotificationParams.DeckElements], position, rotation, (byte)data[NotificationParams.BottomFace], false, player);
					break;
			}
		}

		public void Notify(Element element)
		{
			if (element == null)
				return;

			if (element.Model != null && element.Model.Connection != null)
			{
				Hashtable data = new Hashtable(8);

				switch (element.Manifest.ElementType)
				{
					case GameElementType.Cards:
					case GameElementType.Tiles:
					case GameElementType.Tokens:
					case GameElementType.Boards:
					case GameElementType.GamePieces:
					case GameElementType.Dice:
					case GameElementType.Counters:
						// Plain element types need only the common fields that are set after the
						// switch.
						break;	
					case GameElementType.Decks:
						data[NotificationParams.DeckElements] = ((Deck)element).DeckState.Elements;
						data[NotificationParams.BottomFace] = element.State.BottomFace;
						break;
					default:
						// Unlisted element types return here, before anything is put on the
						// connection.
						return;
				}

				Vector3 pos = element.State.Position;
				Vector3 rot = element.State.Rotation;

				data[NotificationParams.ElementId] = element.Id;
				data[NotificationParams.ManifestId] = element.Manifest.ElementId;
				data[NotificationParams.ElementType] = (int)element.Manifest.ElementType;
				// Vectors travel as three-float arrays, which is the shape the length check in
				// Handle expects.
				data[NotificationParams.Position] = new float[] {pos.X, pos.Y, pos.Z};
				data[NotificationParams.Rotation] = new float[] {rot.X, rot.Y, rot.Z};

				element.Model.Connection.Notify((byte)Notification, data, true);
			}
		}

		public NotificationCode Notification
		{
			get
			{
				return NotificationCode.ElementAdded;
			}
		}
	}
}
