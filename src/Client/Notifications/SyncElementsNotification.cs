/*
 * Synchronises the position and rotation of a set of elements between players. Notify flattens
 * ids, positions and rotations into one reliable message. Handle writes the received vectors back
 * into the matching elements and queues a position-synced event for each, credited to the sender.
 * Unlike the simulation message it carries no physics flag, and Notify queues no local event.
 */
using System.Collections;
using System.Linq;

namespace Ralvitra.Client.Notifications
{
    internal class SyncElementsNotification : INotificationHandler
    {
        public static readonly SyncElementsNotification Instance = new SyncElementsNotification();

        private SyncElementsNotification()
        {
        }

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            #region Read data
            var elementIds = (int[])data[ParameterCode.ElementIds];
            var positionsData = (float[])data[ParameterCode.ElementPositionData];
            var rotationsData = (float[])data[ParameterCode.ElementRotationData];
            #endregion
           
            // Element i's vectors start at i*3; ids the model does not know are skipped without
            // shifting that offset.
            for (int i = 0; i < elementIds.Length; i++)
            {
                var element = model.ElementById(elementIds[i]);
                if (element == null)
                {
                    continue;
                }

                int idx = i * 3;
                if (positionsData.Length < idx + 3 || rotationsData.Length < idx + 3)
                {
                    // Short float arrays end processing; elements before that point are already
                    // updated.
                    return;
                }

                element.State.Position = new Ralvitra.Services.Model.Vector3(positionsData[idx], positionsData[idx + 1], positionsData[idx + 2]);
                element.State.Rotation = new Ralvitra.Services.Model.Vector3(rotationsData[idx], rotationsData[idx + 1], rotationsData[idx + 2]);
                // Queued per element, so listeners see each update separately.
                EventManager.Instance.Queue(new Model.Events.ElementPositionSyncedEvent(element, player));
            }
        }

        public void Notify(Element[] elements)
        {
            if (elements == null || elements.Length == 0)
                return;

            // Uses the shared model instance; without a model or connection nothing is sent.
            var model = Model.Instance;

            if (model != null)
            {
                if (model.Connection != null)
                {
                    var input = new Hashtable(3);
                   
                    input[ParameterCode.ElementIds] = elements.Select(e => e.Id).ToArray();
                    // Three floats per element in the order of the ids: two elements give six
                    // position floats, and the second element's start at index 3.
                    input[ParameterCode.ElementPositionData] = elements.SelectMany(e => new[] { e.State.Position.X, e.State.Position.Y, e.State.Position.Z }).ToArray();
                    input[ParameterCode.ElementRotationData] = elements.SelectMany(e => new[] { e.State.Rotation.X, e.State.Rotation.Y, e.State.Rotation.Z }).ToArray();

                    // Always sent reliable.
                    model.Connection.Notify((byte)Notification, input, true, false);
                }
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementsSynced; }
        }
    }
}
