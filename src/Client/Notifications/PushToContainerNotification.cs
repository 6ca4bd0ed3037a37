/*
 * Adds elements to a container and mirrors the change on other clients. Notify raises a
 * ContainerPushedEvent locally, then sends the container id, the pushed ids and the container's
 * bottom face as the target position. Handle, on the receiving side, puts the ids at the back or
 * front of the container's list. It links each element to the container, copies the container's
 * rotation, and queues a ContainerPushedEvent with the sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Provides operation 'Push to container'.
    /// </summary>
    internal class PushToContainerNotification : INotificationHandler
    {
        private PushToContainerNotification()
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
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            // The (int) cast makes the container id entry required; a null value throws.
            var containerId = (int)data[Notifications.ParameterCodes.ElementId];
            var container = model.ElementById<ContainerBase>(containerId);
            if (container == null)
                return;

            var modelIds = (int[])data[Notifications.ParameterCodes.ElementIds];
            if (modelIds == null || modelIds.Length == 0)
                return;

            var pushedElements = new List<Element>(modelIds.Length);

            // TargetPos is cast to byte and is required once ids are present; Notify fills it from
            // the container's BottomFace.
            var targetPos = (byte)data[Notifications.ParameterCodes.TargetPos];

            // Copying into a list lets ids be appended or prepended before the whole array is
            // replaced.
            var elements = new List<int>(container.ContainerState.Elements);
            // Only the Back value appends; any other byte puts the pushed ids first. For example,
            // existing {1, 2} with pushed {5, 6} gives {1, 2, 5, 6} for Back and {5, 6, 1, 2}
            // otherwise.
            if (targetPos == (byte)HandSide.Back)
            {
                elements.AddRange(modelIds);
            }
            else
            {
                elements.InsertRange(0, modelIds);
            }

            // Ids are added without checking whether the container already lists them, so pushing
            // the same id twice lists it twice.
            container.ContainerState.Elements = elements.ToArray();

            for (var i = 0; i < container.Model.ElementsById(modelIds).Length; ++i)
            {
                var pushedElement = container.Model.ElementsById(modelIds)[i];
                Config.Instance.Log.Debug($"Remote container pushed. As part of deck '{container.Id}' updating element '{pushedElement.Id}' BottomFace with '{container.State.BottomFace}' value.");
                // DeckId is set to the container id. Unlike a deck push, the element keeps its own
                // position and bottom face.
                pushedElement.State.DeckId = container.Id;
                pushedElement.State.Rotation = container.State.Rotation;
                pushedElements.Add(pushedElement);
            }

            EventManager.Instance.Queue(new ContainerPushedEvent(container, pushedElements.ToArray(), player));
        }

        /// <summary>
        /// Notifies other parties about new operation.
        /// </summary>
        /// <param name="container">Target container.</param>
        /// <param name="modelIds">Array of elements to push.</param>
        public void Notify(ContainerBase container, int[] modelIds)
        {
            if (container == null || container.Model == null || modelIds == null || modelIds.Length == 0)
                return;

            // Raised locally before sending, and whether or not a connection exists.
            EventManager.Instance.Raise(new ContainerPushedEvent(container, container.Model.ElementsById(modelIds), container.Model.CurrentPlayer));

            if (container.Model != null && container.Model.Connection != null)
            {
                // The container's bottom face is sent as TargetPos and is compared with
                // HandSide.Back in Handle.
                var data = new Hashtable(4)
                {
                    [Notifications.ParameterCodes.ElementId] = container.Id,
                    [Notifications.ParameterCodes.ElementIds] = modelIds,
                    [Notifications.ParameterCodes.TargetPos] = container.ContainerState.BottomFace
                };

                container.Model.Connection.Notify((byte)this.Notification, data, true);
            }
        }

        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ContainerPush;
            }
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly PushToContainerNotification Instance = new PushToContainerNotification();
    }
}
