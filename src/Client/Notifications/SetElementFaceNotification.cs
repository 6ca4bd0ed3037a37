/*
 * Propagates an element's face change through MasterNotificationBase. Notify packs the element id
 * and its current bottom face and passes them to NotifyMaster. When the base class accepts a
 * notification, it calls OnNotificationAccepted. That method sets the element's bottom face and
 * queues an ElementFaceChangedEvent, unless the controlling player named in the data is the
 * current player.
 */
namespace Ralvitra.Client.Notifications
{
    using System;
    using System.Collections;
    using static Ralvitra.Client.Model.Events;
    using Ralvitra.Services.Model;

    /// <summary>
    /// Provides operation 'Change element face'.
    /// </summary>
    internal class SetElementFaceNotification : MasterNotificationBase
    {
        private SetElementFaceNotification()
        {
            
        }
        
        protected override void OnNotificationAccepted(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;

            if (data == null || data.Count == 0)
                return;

            // Without a PlayerControlledId entry the id is 0, and the lookup below decides what
            // that resolves to.
            var playerId = data.Contains(ParameterCodes.PlayerControlledId) ? (int)data[ParameterCodes.PlayerControlledId] : 0;
            var controlPlayer = model.PlayerById(playerId);
            // When the change names the current player as controller it is not applied again; the
            // comparison uses == on the Player values.
            if (controlPlayer == model.CurrentPlayer)
            {
                return;
            }

            var elementId = (int) data[ParameterCodes.ElementId];
            var element = model.ElementById(elementId);
            if (element == null)
                return;
            
            // The face must arrive as a boxed byte; any other boxed type makes the cast throw.
            var newFace = (byte) data[ParameterCodes.Face];
            Config.Instance.Log.DebugFormat($"<color=yellow>SetElementFaceNotification. Element id: '{elementId}', newFace {newFace}, oldFace {element.State.BottomFace}</color>");

            // The old face is logged just above, before this assignment overwrites it.
            element.State.BottomFace = newFace;
            
            EventManager.Instance.Queue(new ElementFaceChangedEvent(element, player));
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
                var data = new Hashtable(4)
                {
                    [ParameterCodes.ElementId] = element.Id,
                    [ParameterCodes.Face] = element.State.BottomFace
                };

                // Notify does not change the element; BottomFace is read from it, so the new face
                // must already be set before calling.
                this.NotifyMaster(element.Model, data);
            }
        }
        
        /// <summary>
        /// Gets notification code which handles this operation.
        /// </summary>
        public override NotificationCode Notification
        {
            get
            {
                return NotificationCode.ElementFaceChanged;
            }
        }
        
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly SetElementFaceNotification Instance = new SetElementFaceNotification();
    }
}
