/*
 * Synchronises the full table state of a set of elements: position, rotation, bottom face, the
 * locked and simulate-physics flags, and deck and seat ids. Notify flattens these into six
 * parallel arrays with a fixed number of entries per element and sends them reliably. Handle reads
 * each array at the element's own offset, applies the fields that are present and queues one
 * ElementsSyncedEvent for all elements it found, credited to the sender.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace Ralvitra.Client.Notifications
{
    internal class SyncTableNotification : INotificationHandler
    {
        public static readonly SyncTableNotification Instance = new SyncTableNotification();

        private SyncTableNotification()
        {
        }

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            var elementIds = (int[])data[ParameterCode.ElementIds];
            var positionsData = (float[])data[ParameterCode.ElementPositionData];
            var rotationsData = (float[])data[ParameterCode.ElementRotationData];
            // Per element: three position floats, three rotation floats, one bottom-face byte, two
            // flags and two ids.
            var bottomFacesData = (byte[])data[ParameterCode.ElementBottomFaceData];
            var opposedFlags = (bool[])data[ParameterCode.OpposedFlags];
            var stateIds = (int[])data[ParameterCode.ReferencedStateIds];

            // Only elements found in the model end up in the event.
            var processedElements = new List<Element>(elementIds.Length);

            for (int i = 0; i < elementIds.Length; i++)
            {
                var element = model.ElementById(elementIds[i]);
                if (element == null)
                {
                    continue;
                }
                
                int idx = i * 3;
                // Each field is checked on its own, so a short array skips only that field and the
                // loop goes on.
                if (positionsData.Length >= idx + 3 && rotationsData.Length >= idx + 3)
                {
                    element.State.Position = new Ralvitra.Services.Model.Vector3(positionsData[idx], positionsData[idx + 1], positionsData[idx + 2]);
                    element.State.Rotation = new Ralvitra.Services.Model.Vector3(rotationsData[idx], rotationsData[idx + 1], rotationsData[idx + 2]);
                }

                if(bottomFacesData.Length > i)
                    element.State.BottomFace = bottomFacesData[i];

                // Flags and ids use two slots each; for i = 1 both are read at offsets 2 and 3.
                idx = i * 2;
                if (opposedFlags.Length >= idx + 2)
                {
                    // The first flag is Locked and the second SimulatePhysics, the same order
                    // Notify writes them in.
                    element.State.Locked = opposedFlags[idx];
                    element.State.SimulatePhysics = opposedFlags[idx + 1];
                }

                if (stateIds.Length >= idx + 2)
                {
                    var deckId = stateIds[idx];
                    // Zero stands for no deck and no seat, matching the ?? 0 on the sending side.
                    element.State.DeckId = deckId == 0 ? (int?)null : deckId;
                    var seat = stateIds[idx + 1];
                    element.State.Seat = seat == 0 ? (int?)null : seat;
                }

                // Added even when some fields were skipped.
                processedElements.Add(element);
            }

            // One event for the whole batch, queued even when no element was found.
            EventManager.Instance.Queue(new Model.Events.ElementsSyncedEvent(processedElements.ToArray(), player));
        }

        public void Notify(Model model, ICollection<Element> elements)
        {
            // Null or empty input sends nothing.
            if(model == null || elements == null || elements.Count == 0)
                return;

            if (model.Connection != null)
            {
                var processedElements = new List<int>(elements.Count);
                var positionsData = new List<float>(elements.Count * 3);
                var rotationsData = new List<float>(elements.Count * 3);
                var bottomFacesData = new List<byte>(elements.Count);
                var opposedFlags = new List<bool>(elements.Count * 2);
                var stateIds = new List<int>(elements.Count * 2);

                foreach (var element in elements)
                {
                    var state = element.State;
                    // Elements without state are skipped entirely, so every array gets entries for
                    // the same elements and the offsets stay aligned.
                    if(state == null)
                        continue;

                    processedElements.Add(element.Id);

                    var pos = state.Position;
                    positionsData.Add(pos.X);
                    positionsData.Add(pos.Y);
                    positionsData.Add(pos.Z);

                    var rot = state.Rotation;
                    rotationsData.Add(rot.X);
                    rotationsData.Add(rot.Y);
                    rotationsData.Add(rot.Z);

                    bottomFacesData.Add(state.BottomFace);

                    opposedFlags.Add(state.Locked);
                    opposedFlags.Add(state.SimulatePhysics);

                    // A null deck or seat is sent as 0.
                    stateIds.Add(state.DeckId ?? 0);
                    stateIds.Add(state.Seat ?? 0);
                }

                var input = new Hashtable(3);

                input[ParameterCode.ElementIds] = processedElements.ToArray();
                input[ParameterCode.ElementPositionData] = positionsData.ToArray();
                input[ParameterCode.ElementRotationData] = rotationsData.ToArray();
                input[ParameterCode.ElementBottomFaceData] = bottomFacesData.ToArray();
                input[ParameterCode.OpposedFlags] = opposedFlags.ToArray();
                input[ParameterCode.ReferencedStateIds] = stateIds.ToArray();

                // Always sent reliable.
                model.Connection.Notify((byte)Notification, input, true, false);
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.TableSynced; }
        }
    }
}
