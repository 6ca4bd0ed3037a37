/*
 * Routes incoming notifications to handler singletons by their one-byte code. The constructor
 * stores the model and registers a fixed set of handler instances, grouped by each handler's
 * Notification code. Handle looks up a received code and passes the stored model, the sending
 * player and the data to every handler in that group, in registration order. Codes with no group
 * are ignored.
 */
using System;
using System.Collections.Generic;

namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// Class represents notification handlers container. 
    /// Dispatches incoming notifications to the handlers registered for their code.
    /// </summary>
    public class NotificationHandlers
    {
        #region Fields

        /// <summary>
        /// Model object, that the handlers apply to.
        /// </summary>
        readonly Model _model;

        /// <summary>
        /// The _handlers.
        /// </summary>
        private readonly IDictionary<byte, List<INotificationHandler>> _handlers = new Dictionary<byte, List<INotificationHandler>>();

        #endregion

        #region Constructor
        /// <summary>
        /// model must be non-null; it is the one model that every handler call receives.
        /// </summary>
        public NotificationHandlers(Model model)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            _model = model;

            // The order here is the order in which handlers sharing a code run.
            // PlayNetworkSoundsNotification appears twice but is stored once, because
            // RegisterHandlers skips an instance already in its code's list. Each handler's
            // Notification getter is read during this call, so a getter that throws fails
            // construction.
            RegisterHandlers
                (
                    MoveElementNotification.Instance,
                    DropElementNotification.Instance,
                    DragReleaseEementNotification.Instance,
                    MoveCursorNotification.Instance,
                    FlipElementNotification.Instance,
                    SetElementFaceNotification.Instance,
                    PlayNetworkSoundsNotification.Instance,                    
                    RemoveElementNotification.Instance,                   
                    PopFromDeckNotification.Instance,
                    PushToDeckNotification.Instance,
                    PopFromContainerNotification.Instance,
                    PushToContainerNotification.Instance,
                    ShuffleDeckNotification.Instance,
                    AddElementNotification.Instance,
                    LeaveSeatNotification.Instance,
                    JoinSeatNotification.Instance,
                    PromoteHostNotification.Instance,
                    ChangeGameStatusNotification.Instance,
                    ElementsSeatTransferNotification.Instance,
                    ElementsAddToSeatNotification.Instance,
                    ElementsTransferToTableNotification.Instance,
                    ElementsStartTransferToTableNotification.Instance,
                    LaunchDiceNotification.Instance,
                    ChangeElementVisibilityNotification.Instance,
                    ChatMessageRecievedNotification.Instance,
                    GameEnterNotification.Instance,
                    SeatsRefreshedNotification.Instance,
                    LockChangedElementNotification.Instance,
                    PlayNetworkSoundsNotification.Instance,
                    MasterChangedNotification.Instance,
                    SetElementAnimationStateNotification.Instance,
                    CounterValueChangeNotification.Instance,
                    HiddenAreaElementsTransferNotification.Instance,
                    MasterCreateDeckNotification.Instance,
                    TextStatusSetNotification.Instance,
                    SetAfkStatusNotification.Instance,
                    PassTurnNotification.Instance, 
                    SwitchStepNotification.Instance,
                    SelectElementsNotification.Instance,
                    FlipElementsNotification.Instance,
                    MoveElementsNotification.Instance,
                    SyncElementsNotification.Instance,
                    DropElementsNotification.Instance,
                    SimulateElementsNotification.Instance,
                    ControlChangedNotification.Instance,
                    SyncTableNotification.Instance,
                    RestartGamePartyNotification.Instance,
                    ResetGamePartyNotification.Instance,
                    AbandonGamePartyNotification.Instance,
                    TableSettingsSetNotification.Instance,
                    SyncPlayersScoreNotification.Instance,
                    SyncPositionElementNotification.Instance
                
                );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers the handlers.
        /// </summary>
        /// <param name="handlers">
        /// The handlers.
        /// </param>
        private void RegisterHandlers(params INotificationHandler[] handlers)
        {
            // A null or empty argument list registers nothing.
            if (handlers == null || handlers.Length == 0)
                return;

            foreach (var handler in handlers)
            {
                List<INotificationHandler> list;
                // The key is the byte value of the handler's code, which matches the byte that
                // Handle receives.
                if (!_handlers.TryGetValue((byte) handler.Notification, out list))
                {
                    list = new List<INotificationHandler>();
                    _handlers.Add((byte)handler.Notification, list);
                }
                // Registering the same instance again is ignored. Different instances with the
                // same code all stay in the list.
                if (!list.Contains(handler))
                    list.Add(handler);
            }
        }

        /// <summary>
        /// Handle the notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        /// <param name="player">
        /// The player.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        public void Handle(byte notification, Player player, System.Collections.IDictionary data)
        {
            // Every handler for a code receives the same data dictionary, so a change one handler
            // makes to it is seen by the next.
            List<INotificationHandler> list;
                        
            if(_handlers.TryGetValue(notification, out list))
            {
                // Handlers are called from a ToArray copy of the list, in the order they were
                // registered.
                if(list != null && list.Count > 0)
                    foreach (INotificationHandler listener in list.ToArray())
                        listener.Handle(_model, player, data);
            }
        }
        #endregion
    }
}
