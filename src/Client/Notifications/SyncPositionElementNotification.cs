/*
 * Synchronises one element's position and rotation. Notify raises a position-synced event locally
 * and then sends the id with both vectors. Handle applies each received vector that has at least
 * three floats, clears the element's seat and queues the same event for the sender. The class is
 * marked obsolete.
 */
using System;
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    [Obsolete("May be out of date")]
    public class SyncPositionElementNotification : INotificationHandler
    {
        public static readonly SyncPositionElementNotification Instance = new SyncPositionElementNotification();

        private SyncPositionElementNotification()
        {
        }

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null)
                return;

            if (data == null || data.Count == 0)
                return;

            #region Read data
            // An unknown id ends handling without an event.
            var elementId = (int)data[ParameterCode.ElementId];
            var element = model.ElementById(elementId);
            if (element == null)
                return;

            var positionData = (float[])data[ParameterCode.Position];
            // Position and rotation are checked separately, so a missing or short array leaves
            // only that vector unchanged.
            if (positionData != null && positionData.Length >= 3)
                element.State.Position = new Ralvitra.Services.Model.Vector3(positionData[0], positionData[1], positionData[2]);

            var rotationData = (float[])data[ParameterCode.Rotation];
            if (rotationData != null && rotationData.Length >= 3)
                element.State.Rotation = new Ralvitra.Services.Model.Vector3(rotationData[0], rotationData[1], rotationData[2]);

            // The seat is cleared whatever vectors arrived, so on this side the element no longer
            // belongs to a seat.
            element.State.Seat = null;

            #endregion

            EventManager.Instance.Queue(new Model.Events.ElementPositionSyncedEvent(element, player));
        }

        /// <summary>
        /// The local event is raised even when there is no connection to send on.
        /// </summary>
        public void Notify(Element element)
        {
            if (element == null || element.Model == null)
                return;

            // notify local controller
            EventManager.Instance.Raise(new Model.Events.ElementPositionSyncedEvent(element, element.Model.CurrentPlayer));

            // send notification to others
            if (element.Model != null && element.Model.Connection != null)
            {
                var position = element.State.Position;
                var rotation = element.State.Rotation;

                var input = new Hashtable(3);

                input[ParameterCode.ElementId] = element.Id;
                // Each vector goes as its own three-float array, matching the length checks in
                // Handle.
                input[ParameterCode.Position] = new[] { position.X, position.Y, position.Z };
                input[ParameterCode.Rotation] = new[] { rotation.X, rotation.Y, rotation.Z };

                element.Model.Connection.Notify((byte)Notification, input, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementPositionSynced; }
        }
    }
}
