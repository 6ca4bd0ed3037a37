/*
 * Removes elements from a container. Notify raises ContainerPopEvent locally with the current
 * player, then sends the container id and the popped ids. Handle on a receiver drops those ids
 * from the container's element list. It then clears each popped element's DeckId, places it at the
 * container's position and rotation, and queues ContainerPopEvent with the sending player. Notify
 * itself changes no container or element state.
 */
using System.Collections;
using System.Linq;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
    class PopFromContainerNotification : INotificationHandler
    {
        PopFromContainerNotification() { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            var containerId = (int)data[(byte)NotificationParameterCode.ElementId];
            ContainerBase container = model.ElementById<ContainerBase>(containerId);
            if (container == null)
                return;

            var popElements = (int[]) data[(byte) NotificationParameterCode.ElementsToPop];
            if (popElements == null || popElements.Length == 0)
                return;

            var elements = new System.Collections.Generic.List<Element>(popElements.Length);
            // Every entry matching a popped id is removed. For example, Elements {3,5,8} with pop
            // {5} gives {3,8}.
            container.ContainerState.Elements = container.ContainerState.Elements.Where(e => !popElements.Contains(e)).ToArray();

            // Only ids that resolve to elements are moved and reported; unknown ids are still
            // removed from the list above.
            foreach (Element el in container.Model.ElementsById(popElements))
            {
                Config.Instance.Log.Debug(string.Format("Remote container popped. As part of container '{0}' updating element '{1}' BottomFace with '{2}' value.",container.Id, el.Id, container.State.BottomFace));
                el.State.DeckId = null;
                // Popped elements start at the container's pose, rotation and position alike.
                el.State.Rotation = container.State.Rotation;
                el.State.Position = container.State.Position;
                elements.Add(el);
            }

            EventManager.Instance.Queue(new ContainerPopEvent(container, elements.ToArray(), player));
        }

        public void Notify(ContainerBase container, int[] modelIds)
        {
            // Nothing happens for a null container or an empty id list.
            if (container != null && modelIds != null && modelIds.Length > 0)
            {
                // The local event is raised before the connection check, so it fires even when
                // nothing is sent.
                EventManager.Instance.Raise(new ContainerPopEvent(container, container.Model.ElementsById(modelIds), container.Model.CurrentPlayer));
                if (container.Model != null && container.Model.Connection != null)
                {
                    var parameters = new Hashtable(4);
                    parameters[(byte)NotificationParameterCode.ElementId] = container.Id;
                    parameters[(byte)NotificationParameterCode.ElementsToPop] = modelIds;
                    
                    container.Model.Connection.Notify((byte)Notification, parameters, true);
                }
            }
        }


        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.ContainerPop;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly PopFromContainerNotification Instance = new PopFromContainerNotification();
        #endregion
    }
}
