/*
 * Shares physics-simulation updates for table elements between players. Notify packs element ids,
 * flattened position and rotation floats and a simulated flag, sends them, and queues a local
 * simulation event per element. Handle unpacks a received payload into the elements' state and
 * queues the same event for the sending player. Both sides expect three floats per element, in the
 * order of the ids.
 */
using System.Collections;
using System.Linq;

namespace Ralvitra.Client.Notifications
{
    internal class SimulateElementsNotification : INotificationHandler
    {
        public static readonly SimulateElementsNotification Instance = new SimulateElementsNotification();

        private SimulateElementsNotification()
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

            bool simulated = (bool)data[ParameterCode.Simulated];
            #endregion

            // Index i runs over the ids, and element i's floats start at i*3; for example, i = 2
            // reads positions 6, 7 and 8.
            for (int i = 0; i < elementIds.Length; i++)
            {
                var element = model.ElementById(elementIds[i]);
                if (element == null)
                {
                    // Unknown ids are skipped without shifting the float index, so later elements
                    // stay aligned.
                    continue;
                }

                int idx = i * 3;
                if (positionsData.Length < idx + 3 || rotationsData.Length < idx + 3)
                {
                    // Too few floats ends the whole loop; elements handled before that keep their
                    // new state.
                    return;
                }

                element.State.Position = new Ralvitra.Services.Model.Vector3(positionsData[idx], positionsData[idx + 1], positionsData[idx + 2]);
                element.State.Rotation = new Ralvitra.Services.Model.Vector3(rotationsData[idx], rotationsData[idx + 1], rotationsData[idx + 2]);
                // The same simulated flag applies to every element in the message.
                element.State.SimulatePhysics = simulated;

                EventManager.Instance.Queue(new Model.Events.ElementSimulationEvent(element, player));
            }
        }

        public void Notify(Element[] elements, bool doSimulation, bool reliable)
        {
            if (elements == null || elements.Length == 0)
                return;

            var model = Model.Instance;
            if (model == null || model.Connection == null)
                return;

            #region Prepare Table
            var input = new Hashtable(4);

            // The SelectMany lists keep the order of the ids, so element i's vector sits at i*3 on
            // the receiving side.
            input[ParameterCode.ElementIds] = elements.Select(e => e.Id).ToArray();
            input[ParameterCode.ElementPositionData] = elements.SelectMany(e => new[] { e.State.Position.X, e.State.Position.Y, e.State.Position.Z }).ToArray();
            input[ParameterCode.ElementRotationData] = elements.SelectMany(e => new[] { e.State.Rotation.X, e.State.Rotation.Y, e.State.Rotation.Z }).ToArray();

            input[ParameterCode.Simulated] = doSimulation;
            #endregion

            // Reliability is chosen by the caller here.
            model.Connection.Notify((byte)Notification, input, reliable, false);
            // After sending, each local element gets the same event a receiver would queue,
            // credited to the current player.
            foreach (var el in elements)
            {
                EventManager.Instance.Queue(new Model.Events.ElementSimulationEvent(el, model.CurrentPlayer));
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.ElementsSimulationChange; }
        }
    }
}
