/*
 * Syncs positions, rotations and simulation step times for many elements in one message. Notify
 * flattens each element's Position and Rotation into float arrays, three entries per element, in
 * the same order as the id array. It also adds the current player's id and the caller's delta
 * times. Handle walks the id array, reads the triple at i*3 for each element, updates its state,
 * and queues one ElementMovedEvent per element.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    class MoveElementsNotification : INotificationHandler
    {
        MoveElementsNotification()
        { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            var elementIds = (int[])data[(byte) NotificationParameterCode.ElementIds];
            var positions = (float[]) data[(byte) NotificationParameterCode.ElementPosition];
            var rotations = (float[]) data[(byte)NotificationParameterCode.ElementRotation];
            // updateTimes is indexed per element, not per triple: updateTimes[i] belongs to
            // elementIds[i].
            var updateTimes = (float[])data[(byte) NotificationParameterCode.ElementSimulationDeltaTime];
            
            // The mover is null when UpdaterId is unknown, and the events then carry null.
            var mover = model.PlayerById((int)data[(byte)NotificationParameterCode.UpdaterId]);

            for (int i = 0; i < elementIds.Length; i++)
            {
                Element element = model.ElementById(elementIds[i]);
                // An unknown id is skipped but still uses its slot i, so later elements keep their
                // offsets.
                if (element == null)
                    continue;

                // For example, the element at index 2 reads positions[6], [7] and [8], and the
                // same slots in rotations.
                var ix = i * 3;
                // A short position array ends handling here, and elements already updated keep
                // their new state.
                if (positions.Length < ix+2)
                    return;
                element.State.Position = new Vector3(positions[ix], positions[ix + 1], positions[ix + 2]);
                element.State.Rotation = new Vector3(rotations[ix], rotations[ix + 1], rotations[ix + 2]);
                element.State.SimulationDeltaTime = updateTimes[i];

                EventManager.Instance.Queue(new ElementMovedEvent(element, mover));
            }

        }

        /// <summary>
        /// Notifies other clients about the position changes of the set of <paramref name="elements"/>.
        /// </summary>
        /// <param name="elements">An array of <see cref="Element"/>.</param>
        public void Notify(Element[] elements, float[] deltaTime)
        {
            // Uses Model.Instance rather than a passed model. deltaTime is sent as given, and
            // Handle reads one entry per element in the same order as elements.
            if (elements == null || elements.Length == 0)
                return;

            Model model = Model.Instance;
            if (model != null && model.Connection != null)
            {                
                // Post event with remote flag

                var parameters = new Hashtable(5);
                parameters[(byte)NotificationParameterCode.ElementIds] = elements.Select(e => e.Id).ToArray();
                // Each element contributes X, Y, Z in turn. For example, two elements give a
                // six-float array.
                parameters[(byte)NotificationParameterCode.ElementPosition] = elements.SelectMany(e => new[] { e.State.Position.X, e.State.Position.Y, e.State.Position.Z }).ToArray();  // `SelectMany` flattens request to IEnumerable<float>
                parameters[(byte)NotificationParameterCode.ElementRotation] = elements.SelectMany(e => new[] { e.State.Rotation.X, e.State.Rotation.Y, e.State.Rotation.Z }).ToArray();
                parameters[(byte)NotificationParameterCode.UpdaterId] = model.CurrentPlayer.Id;
                parameters[(byte) NotificationParameterCode.ElementSimulationDeltaTime] = deltaTime;
                model.Connection.Notify((byte)Notification, parameters, false);
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementsMoved;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly MoveElementsNotification Instance = new MoveElementsNotification();
        #endregion
    }
}
