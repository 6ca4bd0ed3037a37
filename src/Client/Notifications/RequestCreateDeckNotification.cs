/*
 * Sends a deck's element list, face, position and rotation as a request to create a deck. Notify
 * builds the table from the element and passes it through Handle locally, with the current player
 * as sender. It then sends the same table on the connection. Handle goes past its checks only on a
 * client whose current player is master. There it reads the element id and builds position and
 * rotation vectors when three floats are given.
 */
using System.Collections;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using static Ralvitra.Client.Notifications.ParameterCodes;
using Vector3 = Ralvitra.Services.Model.Vector3;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Provides operation 'Request deck creation'.
    /// </summary>
    public class RequestCreateDeckNotification : INotificationHandler
    {
        private RequestCreateDeckNotification()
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
            Config.Instance.Log.Info("RequestCreateDeck.Handle");
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            // Non-master clients stop here, after the first log line has already been written.
            if (!model.CurrentPlayer.IsMaster)
                return;
            
            Config.Instance.Log.Info("RequestCreateDeck.Handle by Master");
            // The (int) cast makes the element id entry required on the master.
            var modelId = (int)data[ElementId];

            Vector3 position = null;
            var pos = (float[])data[Position];
            // A missing array, or one whose length is not 3, leaves the vector null instead of
            // throwing.
            if (pos != null && pos.Length == 3)
                position = new Vector3(pos[0], pos[1], pos[2]);

            Vector3 rotation = null;
            var rot = (float[])data[Rotation];
            // Rotation follows the same rule as position: exactly three floats or null.
            if (rot != null && rot.Length == 3)
                rotation = new Vector3(rot[0], rot[1], rot[2]);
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
                var data = new Hashtable(7)
                {
                    [ElementIds] = ((Deck)element).DeckState.Elements,
                    [TargetPos] = element.State.BottomFace,
                    [ElementId] = element.Id
                };

                var pos = element.State.Position;
                var rot = element.State.Rotation;
                // Position and rotation go out as X, Y, Z float arrays, the form Handle checks
                // for.
                data[Position] = new []{ pos.X, pos.Y, pos.Z };
                data[Rotation] = new []{ rot.X, rot.Y, rot.Z };

                // Handle runs locally before sending, with the same table, so the sending client
                // acts on it too when it is master.
                Handle(element.Model, element.Model.CurrentPlayer, data);

                element.Model.Connection.Notify((byte) this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification => NotificationCode.RequestCreateDeck;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly RequestCreateDeckNotification Instance = new RequestCreateDeckNotification();
    }
}
