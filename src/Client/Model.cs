/*
 * Keeps the client-side state of one loaded table, setup, preview or demo (elements, seats and
 * players) in a single Model instance, and announces changes as named events through EventManager.
 * Loading always goes through LoadModel, which clears the previous content, records the mode,
 * content id and content action, and hands off to LoadModelAction. LoadModelAction prepares the
 * game connection and runs the content action only once the connection reports Joined. Content
 * actions fetch data from the web API and build elements with AddByResource, which picks the
 * Element subclass from the manifest type and queues ElementAdded. Players are merged from API and
 * network joins under a reader-writer lock, and UpdatePlayersSeats links seats to players through
 * PlayerId. Decks are created by nested actions that first get a persistent id, from the API or
 * computed locally, and then create the deck element over its member elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ralvitra.Client.Actions;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client {
    /// <summary>
    /// A single instance exists for the process: the static constructor creates it and stores it in
    /// Instance, and any later construction throws. The public members load, reload and unload
    /// content. The nested Events class defines every notification the model can raise. The nested
    /// private action classes carry the asynchronous web API steps, whose callbacks write back into
    /// this object.
    /// </summary>
    public class Model {
        #region Public

        /// <summary>
        /// Holds the full manifest array from the last setup response, assigned in
        /// LoadSetupAction.Setup_OnComplete. Clear does not reset it, so after a later load in
        /// another mode it still holds that setup's manifests.
        /// </summary>
        public ManifestInfo[] SetupElementsInfo;

        /// <summary>
        /// Runs once, before the first use of Model. When the instance constructor checks Instance
        /// inside this call, the property is still null, so this first construction succeeds and
        /// becomes the shared instance.
        /// </summary>
        static Model()
        {
            Instance = new Model();
        }

        /// <summary>
        /// Any construction after the static one finds Instance already set and throws
        /// ApplicationException. The current player is created here and put first in the player
        /// list. ClearPlayers keeps this same object, so CurrentPlayer refers to the same Player
        /// for the model's whole lifetime. The connection service is created once here and receives
        /// this model.
        /// </summary>
        public Model()
        {
            if (Instance != null)
            {
                throw new ApplicationException("Model already initialized");
            }

            CurrentPlayer = new Player(this);
            players.Add(CurrentPlayer);

            // The model keeps this one service for its lifetime. Unload terminates it, and
            // Disconnect, Reconnect and Update forward to it.
            this._connectionService = new Net.ConnectionService(this);
        }

        /// <summary>
        /// Pairs a notification code with free-form parameters. SystemNotificationEvent carries it
        /// as its payload, and listeners read Parameters according to Code.
        /// </summary>
        public struct SystemNotificationData {
            public SystemNotificationCode Code;
            public object[] Parameters;

            /// <summary>
            /// Because of params, a call that passes only a code leaves Parameters as an empty
            /// array rather than null.
            /// </summary>
            public SystemNotificationData(SystemNotificationCode code, params object[] values) {
                Code = code;
                Parameters = values;
            }
        }

        /// <summary>
        /// Immutable chat entry: every property has a private setter, so values are fixed when the
        /// constructor runs.
        /// </summary>
        public struct ChatMessage {
            public string PlayerName { get; private set; }
            public SeatColor PlayerColor { get; private set; }
            public string Text { get; private set; }
            public DateTime LocalTime { get; private set; }
            public ChatEntryType EntryType { get; private set; }

            /// <summary>
            /// Chaining to this() zero-initialises the struct so the auto-properties can be
            /// assigned in the constructor. ToLocalTime treats a DateTime whose Kind is Unspecified
            /// as UTC, so callers should pass UTC or Unspecified values and not local ones.
            /// </summary>
            public ChatMessage(string playerName, SeatColor playerColor, string text, DateTime dateUtc, ChatEntryType entryType)
                : this() {
                Text = text;
                PlayerColor = playerColor;
                PlayerName = playerName;
                EntryType = entryType;
                LocalTime = dateUtc.ToLocalTime();
            }

            /// <summary>
            /// Compares name, colour, text and entry type, and leaves LocalTime out. Two identical
            /// lines from the same player sent at different times therefore count as equal.
            /// </summary>
            public bool Equals(ChatMessage other) {
                return string.Equals(PlayerName, other.PlayerName)
                       && PlayerColor == other.PlayerColor
                       && string.Equals(Text, other.Text)
                       && EntryType == other.EntryType;
            }

            /// <summary>
            /// Mixes name, colour and text with the multiplier 397. EntryType is left out, which
            /// still keeps equal messages at equal hashes because they share these three fields.
            /// Example: null name, a colour whose integer value is 2, and null text give (0*397)^2
            /// = 2, then (2*397)^0 = 794. Overflow wraps silently inside unchecked.
            /// </summary>
            public override int GetHashCode() {
                unchecked {
                    int hashCode = (PlayerName != null ? PlayerName.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (int)PlayerColor;
                    hashCode = (hashCode * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public static bool operator ==(ChatMessage left, ChatMessage right) {
                return left.Equals(right);
            }

            public static bool operator !=(ChatMessage left, ChatMessage right) {
                return !left.Equals(right);
            }

            /// <summary>
            /// A null or non-ChatMessage argument returns false. A boxed ChatMessage is unboxed and
            /// compared with the typed Equals above.
            /// </summary>
            public override bool Equals(object other) {
                if (other == null) return false;
                return other is ChatMessage && Equals((ChatMessage)other);
            }
        }

        /// <summary>
        /// Display text for the loaded content. LoadSetupAction fills Title, Description,
        /// Description2 and TitleImageUrl, a preview load fills Title, TitleImageUrl and
        /// Description, and Clear sets Info back to null.
        /// </summary>
        public class ModelInfo
        {
            public string Title { get; set; }
            public string TitleImageUrl { get; set; }
            public string Description { get; set; }
            public string Description2 { get; set; }
        }

        /// <summary>
        /// Describes the loaded setup. LoadSetupAction builds it from the setup response,
        /// InitializeGame may replace it, and the ZeroCamera property of Model reads and writes its
        /// ZeroCamera JSON.
        /// </summary>
        public class SetupInfo
        {
            public int Id { get; set; }
            public int PublicId { get; set; }
            public int? GameGroupId { get; set; }
            public string Title { get; set; }

            #region hack
            // issue 602
            // We need store camera position with model, because of account user
            // need moving camera on level where model showing. And when user
            // close app, quit from level, level leave, camera position is resetting.
            // Then user logining and level loading, camera get's default position.
            // That's bad logick for users UX_flow and it's hurts eyes/feelings.
            // Setup is best place to store camera.
            // Also we need to store default camera position for implementing reset camera
            // button function. It's base camera for models. At least people usually don't
            // play models ¯\_(ツ)_/¯ 
            // That's partial solution and we need to think well on implementation of camera position
            // storageQuil at first.

            public string ZeroCamera { get; set; }

            #endregion

            /// <summary>
            /// After a setup load, PlayersMin is the smaller of the two response values and
            /// PlayersMax the larger, so PlayersMin &lt;= PlayersMax holds even when the response
            /// swapped them.
            /// </summary>
            public int PlayersMin { get; set; }
            public int PlayersMax { get; set; }
            /// <summary>
            /// LoadSetupAction sets both flags to true when the response has no SetupSettings, so
            /// hand and decks are allowed by default.
            /// </summary>
            public bool AllowHand { get; set; }
            public bool AllowDecks { get; set; }
            public string BundleUrl { get; set; }
            public int BundleSize { get; set; }
            public string[] SetupStatuses { get; set; }
            public TurnbasedInfo TurnbasedInfo { get; set; }
            public GameTableSettings TableSettings { get; set; }
            public GameFinishMode FinishMode { get; set; }
        }

        /// <summary>
        /// Payload of ConnectionStateNotificationEvent. Listeners tell a full reconnect from the
        /// ReconnectedLite variant by this value.
        /// </summary>
        public enum ConnectionNotification {
            Disconnected,
            Connected,
            ReconnectFailed,
            Reconnected,
            ReconnectedLite,
        }

        /// <summary>
        /// Code carried inside SystemNotificationData. In this class,
        /// ErrorAddingAsElementIsPublishing is queued when an element manifest has an Unknown
        /// representation, and ExceededRandomElementsNumber when a random element group is already
        /// fully placed.
        /// </summary>
        public enum SystemNotificationCode {
            SetupSaved,
            SetupSavedAndPublished,
            SetupSaveFailed,
            CameraSaved,
            CameraSaveFailed,
            PlayerCameraSaved,
            PlayerEnteredGame,
            PlayerLeftGame,
            PlayerLeftSeat,
            PlayerTookSeat,
            PlayerKicked,
            HostTransfered,
            PlayerChangedColor,
            GameStarted,
            GamePaused,
            GameResumed,
            GameRestarted,
            GameChanged,
            ExceededRandomElementsNumber,
            ErrorAddingAsElementIsPublishing,
            BugreportSent,
            TurnPassedToPlayer,
            TurnbasedModeChanged,
            PhotonClientProxyRequested,

            CameraLocked,
            CameraUnlocked
        }

        /// <summary>
        /// The string constants are the keys that subscribers pass to EventManager.Subscribe, as
        /// LoadModelAction does with GameConnectionStateChanged. Each nested event class returns
        /// one of them from Name. Subscribe through the constants and not the literals, because
        /// several key texts differ from the constant names, for example ElementSelectionChanged
        /// maps to "Model.Element.Selected".
        /// </summary>
        public static class Events {
            public const string AuthenticationRequired = "Model.Session.AuthRequired";
            public const string SessionLimitsAchieved = "Model.Session.LimitsAchieved";

            public const string ApplicationExit = "Application.Exit";
            public const string ShowHelp = "Application.Help";
            public const string LearnMore = "Application.LearnMore";
            public const string ShowSettingsDialog = "Application.ShowSettings";
            public const string AbandonGame = "Application.AbandonGame";
            public const string NotifyAbandonGame = "Application.NotifyAbandonGame";

            public const string CursorMoved = "Model.Cursor.Moved";

            public const string GameConnectionStateChanged = "GameConnection.State.Changed";
            public const string ConnectionStateNotification = "GameConnection.State.Notification";

            public const string ElementAdded = "Model.Element.Added";
            public const string ElementRemoved = "Model.Element.Removed";
            public const string ElementSelectionChanged = "Model.Element.Selected";
            public const string ElementMoved = "Model.Element.Moved";
            public const string ElementDropped = "Model.Element.Droppped";
            public const string ElementSimulationChanged = "Model.Element.SimulationChanged";
            public const string ElementControlChanged = "Model.Element.ControlChanged";
            public const string ElementAbortControl = "Model.Element.ControlAbort";
            public const string ElementDragRelease = "Model.Element.DragRelease";
            public const string ElementPositionSynced = "Model.Element.PositionSynced";
            public const string ElementFlipped = "Model.Element.Flipped";
            public const string ImposibleUserAction = "Model.Element.ImposibleUserAction";
            public const string ElementLockChanged = "Model.Element.LockChanged";
            public const string ElementsMovedToHand = "Model.Element.MovedTohand";
            public const string DiceLaunched = "Model.Dice.Launched";
            public const string ElementFaceChanged = "Model.Element.FaceChanged";
            public const string ElementVisibilityChanged = "Model.Element.VisibilityChanged";
            public const string ElementsSynced = "Model.Element.Synced";
            public const string ElementPoped = "Model.Element.Poped";
            public const string ElementSynced = "Model.Element.SingleElementSynced";
            public const string ElementAnimationStateChanged = "Model.Element.AnimationStateChanged";
            public const string HiddenAreaElementTransfer = "Model.Element.HiddenAreaTransfer";
            public const string ElementPartyStateChanged = "Model.Element.PartyStateChanged";

            public const string CounterValueChanged = "Model.Counter.ValueChanged";

            public const string NetworkSoundsPlayed = "Model.Audio.SoundPlayed";

            public const string DeckShuffled = "Model.Deck.Shuffled";
            public const string DeckPushed = "Model.Deck.Pushed";
            public const string DeckPop = "Model.Deck.Pop";
            public const string DeckValidate = "Model.Deck.Validated";
            public const string DeckInvalidate = "Model.Deck.Invalidated";

            public const string BagPushed = "Model.Bag.Pushed";
            public const string BagPop = "Model.Bag.Pop";

            public const string ContainerPushed = "Model.Container.Pushed";
            public const string ContainerPop = "Model.Container.Pop";

            public const string GameStatusChanged = "Model.Game.Status.Changed";
            public const string ModelLoadAborted = "Model.LoadAborted";
            public const string ModelLoadStart = "Model.LoadStart";
            public const string ModelLoaded = "Model.Loaded";
            public const string ModelEmpty = "Model.Empty";
            public const string ModelUnloadResources = "Model.UnloadReources";

            public const string SuggestedServerAquired = "Model.SuggestedServerAquired";

            public const string PlayerJoined = "Model.Player.Joined";
            public const string PlayerLeft = "Model.Player.Left";
            public const string PlayerEnteredGame = "Model.Player.EnteredGame";
            public const string PlayersScoreChanged = "Model.Players.Score.Changed";

            public const string SeatUpdated = "Model.Seat.Updated";
            public const string SeatsRefreshed = "Model.Seats.Refreshed";
            public const string SeatHandUpdated = "Model.Seats.HandUpdated";
            public const string SeatUpdateDefaultCamera = "Model.Seats.UpdateDefaultCamera";
            public const string SeatGoToDefaultCamera = "Model.Seats.GoToDefaultCamera";
            public const string SeatGoToLastCamera = "Model.Seats.GoToLastCamera";
            public const string SeatRequestColorChange = "Model.Seats.RequestColorChange";
            public const string ElementsTransferToTable = "Model.Seats.TransferToTable";
            public const string ElementsStartTransferToTable = "Model.Seats.StartTransferToTable";

            public const string ChatMessageRecieved = "Model.Chat.MessageRecieved";
            public const string ChatLogLoaded = "Model.Chat.LogLoaded";

            public const string SystemNotificationRaised = "Model.System.Notification";

            public const string ElementLoadingError = "Model.Error.ElementLoadingError";
            public const string CreateSetupElementError = "Model.Error.CreateSetupElementError";
            public const string ExceededRandomElementsNumber = "Model.Error.ExeededRandomElementNumber";
            
            public const string TextStatusSet = "Model.TextStatus.StatusSet";
            public const string AfkStatusSet = "Model.AfkStatus.StatusSet";
            public const string UpdateTurnbased = "Model.Turnbased.TurnPassed";

            public const string ConnectToSteamLobby = "Model.Steam.ConnectToLobby";
            public const string TableSettingsSet = "Model.TableSettingsSet";

            public const string FriendAdded = "Model.Player.FriendAdded";
            public const string FriendNotAdded = "Model.Player.FriendNotAdded";
            public const string FriendRemoved = "Model.Player.FriendRemoved";
            public const string FriendNotRemoved = "Model.Player.FriendNotRemoved";

            public const string ShowRules = "Model.ShowRules";

            public const string GoToMenu = "Model.GoToMenu";

            /// <summary>
            /// Like most event classes here, the constructor is internal, so only this assembly can
            /// raise the event. A null model throws ArgumentNullException before the event exists.
            /// </summary>
            public class GoToMenuEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.GoToMenu; }
                }

                internal GoToMenuEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");

                    Args = model;
                }
            }

            public class AuthenticationRequiredEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.AuthenticationRequired; }
                }

                internal AuthenticationRequiredEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");

                    Args = model;
                }
            }

            public class SessionLimitsAchievedEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.SessionLimitsAchieved; }
                }

                internal SessionLimitsAchievedEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");

                    Args = model;
                }
            }

            /// <summary>
            /// Unlike the other model-carrying events, this constructor is public and does not
            /// check for a null model.
            /// </summary>
            public class ConnectToSteamEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ConnectToSteamLobby; }
                }

                public ConnectToSteamEvent(Model model) {
                    Args = model;
                }
            }

            /// <summary>
            /// The friend events carry only a user id as a long. Success and failure for adding or
            /// removing a friend are separate event types, so listeners subscribe to each key they
            /// need.
            /// </summary>
            public class FriendAddedEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.FriendAdded; }
                }

                internal FriendAddedEvent(long userId) {
                    Args = userId;
                }
            }

            public class FriendNotAddedEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.FriendNotAdded; }
                }

                internal FriendNotAddedEvent(long userId) {
                    Args = userId;
                }
            }

            public class FriendRemovedEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.FriendRemoved; }
                }

                internal FriendRemovedEvent(long userId) {
                    Args = userId;
                }
            }

            public class FriendNotRemovedEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.FriendNotRemoved; }
                }

                internal FriendNotRemovedEvent(long userId) {
                    Args = userId;
                }
            }

            /// <summary>
            /// Carries a ConnectionNotification value. Being a value type, it cannot be null, so no
            /// check is needed.
            /// </summary>
            public class ConnectionStateNotificationEvent : Event<ConnectionNotification> {
                public override string Name {
                    get { return Model.Events.ConnectionStateNotification; }
                }

                internal ConnectionStateNotificationEvent(ConnectionNotification state) {
                    Args = state;
                }
            }

            /// <summary>
            /// The processor in LoadModelAction subscribes to this key and reads Args.State,
            /// waiting for ConnectionState.Joined. The public constructor rejects a null
            /// connection.
            /// </summary>
            public class GameConnectionStateChangedEvent : Event<GameConnection> {
                public override string Name {
                    get { return Model.Events.GameConnectionStateChanged; }
                }
                public GameConnectionStateChangedEvent(GameConnection game) {
                    if(game == null) throw new ArgumentNullException("game");

                    Args = game;
                }
            }

            /// <summary>
            /// The player may be null; no check is made for exit, help or learn-more events.
            /// </summary>
            public class ApplicationExitEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.ApplicationExit; }
                }

                public ApplicationExitEvent(Player player) {
                    Args = player;
                }
            }

            public class ShowHelpEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.ShowHelp; }
                }

                internal ShowHelpEvent(Player player) {
                    Args = player;
                }
            }

            public class LearnMoreEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.LearnMore; }
                }

                internal LearnMoreEvent(Player player) {
                    Args = player;
                }
            }

            public class ShowSettingsDialogEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ShowSettingsDialog; }
                }

                internal ShowSettingsDialogEvent(Model model) {
                    Args = model;
                }
            }

            public class AbandonGameEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.AbandonGame; }
                }

                internal AbandonGameEvent(Model model) {
                    Args = model;
                }
            }

            public class NotifyAbandonGameEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.NotifyAbandonGame; }
                }

                internal NotifyAbandonGameEvent(Model model) {
                    Args = model;
                }
            }

            /// <summary>
            /// The moving player is both the initiator and the payload, and it must not be null.
            /// </summary>
            public class CursorMovedEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.CursorMoved; }
                }

                internal CursorMovedEvent(Player player) {
                    if (player == null) throw new ArgumentNullException("player");
                    InitiatedBy = player;

                    Args = player;
                }
            }

            /// <summary>
            /// The element must be non-null, while the initiator may be null.
            /// AddElementInternal(Element, Player) queues this event with whatever initiator its
            /// caller passed.
            /// </summary>
            public class ElementAddedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementAdded; }
                }

                internal ElementAddedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            public class ElementSelectionChangedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementSelectionChanged; }
                }

                internal ElementSelectionChangedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            /// <summary>
            /// RemoveElementInternal always queues this event with the current player as initiator,
            /// whoever caused the removal.
            /// </summary>
            public class ElementRemovedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementRemoved; }
                }

                internal ElementRemovedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            public class ElementMovedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementMoved; }
                }

                internal ElementMovedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            public class ElementDroppedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementDropped; }
                }

                internal ElementDroppedEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class ElementSimulationEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementSimulationChanged; }
                }

                internal ElementSimulationEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class ElementControlEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementControlChanged; }
                }

                internal ElementControlEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class AbortControlEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementAbortControl; }
                }

                internal AbortControlEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class ElementDragReleaseEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementDragRelease; }
                }

                internal ElementDragReleaseEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class ElementPositionSyncedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementPositionSynced; }
                }

                internal ElementPositionSyncedEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;

                    Args = element;
                }
            }

            public class ElementFlippedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementFlipped; }
                }

                internal ElementFlippedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            /// <summary>
            /// Carries no element: only InitiatedBy is set, so Args keeps the Event&lt;Element&gt;
            /// default.
            /// </summary>
            public class ImposibleUserActionEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ImposibleUserAction; }
                }

                internal ImposibleUserActionEvent(Player initiatedBy) {
                    InitiatedBy = initiatedBy;
                }
            }

            /// <summary>
            /// Through params, a call with no elements yields an empty array and is accepted, while
            /// an explicit null array throws.
            /// </summary>
            public class ElementLockChangedEvent : Event<Element[]> {
                public override string Name {
                    get { return Model.Events.ElementLockChanged; }
                }

                internal ElementLockChangedEvent(Player initiatedBy, params Element[] elements) {
                    if (elements == null) throw new ArgumentNullException("elements");
                    InitiatedBy = initiatedBy;

                    Args = elements;
                }
            }

            /// <summary>
            /// The payload pairs a player with the ids of the elements moved into that player's
            /// hand. Neither part is checked for null.
            /// </summary>
            public class ElementsMovedToHandEvent : Event<KeyValuePair<Player, int[]>> {
                public override string Name {
                    get { return Model.Events.ElementsMovedToHand; }
                }

                internal ElementsMovedToHandEvent(KeyValuePair<Player, int[]> elements) {
                    Args = elements;
                }
            }

            public class DiceLaunchedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.DiceLaunched; }
                }

                internal DiceLaunchedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            /// <summary>
            /// State holds the new animation state beside the element, so listeners need not read
            /// it back from the element.
            /// </summary>
            public class ElementAnimationStateChangedEvent : Event<Element> {
                public ElementAnimationState State { get; protected set; }

                public override string Name {
                    get { return Model.Events.ElementAnimationStateChanged; }
                }

                internal ElementAnimationStateChangedEvent(Element element, ElementAnimationState state, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");

                    State = state;
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            public class ElementFaceChangedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementFaceChanged; }
                }

                internal ElementFaceChangedEvent(Element element, Player initiatedBy) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = initiatedBy;

                    Args = element;
                }
            }

            public class ElementVisibilityChangedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementVisibilityChanged; }
                }

                /// <summary>
                /// Has no initiator, so InitiatedBy stays at the base default.
                /// </summary>
                internal ElementVisibilityChangedEvent(Element element) {
                    if (element == null) throw new ArgumentNullException("element");

                    Args = element;
                }
            }

            public class ElementsSyncedEvent : Event<Element[]> {
                public override string Name {
                    get { return Model.Events.ElementsSynced; }
                }

                internal ElementsSyncedEvent(Element[] elements, Player player) {
                    if (elements == null) throw new ArgumentNullException("elements");
                    InitiatedBy = player;

                    Args = elements;
                }
            }

            public class ElementPopedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementPoped; }
                }
                internal ElementPopedEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;
                    Args = element;
                }
            }

            public class ElementSyncedEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.ElementSynced; }
                }
                internal ElementSyncedEvent(Element element, Player player) {
                    if (element == null) throw new ArgumentNullException("element");
                    InitiatedBy = player;
                    Args = element;
                }
            }

            public class HiddenAreaElementTransferEvent : Event<Element> {
                public override string Name {
                    get { return Model.Events.HiddenAreaElementTransfer; }
                }

                internal HiddenAreaElementTransferEvent(Element element) {
                    Args = element;
                }
            }

            /// <summary>
            /// Carries raw per-property state records of the kind CreateDeckAction builds. The
            /// array is not checked for null.
            /// </summary>
            public class ElementPartyStateChangedEvent : Event<ElementPartyState[]> {
                public override string Name {
                    get { return Model.Events.ElementPartyStateChanged; }
                }

                public ElementPartyStateChangedEvent(ElementPartyState[] states) {
                    Args = states;
                }
            }

            /// <summary>
            /// Animated tells listeners whether to show the value change with animation.
            /// </summary>
            public class CounterValueChangedEvent : Event<Element> {
                public bool Animated { get; private set; }

                public override string Name {
                    get { return Model.Events.CounterValueChanged; }
                }

                internal CounterValueChangedEvent(Element counter, Player initiatedBy, bool animated) {
                    if (counter == null) throw new ArgumentNullException("counter");
                    InitiatedBy = initiatedBy;

                    Args = counter;
                    Animated = animated;
                }
            }

            /// <summary>
            /// The sound alias is the payload, and the element ids travel in the public ElementIds
            /// field, which may be null. An empty alias throws ArgumentNullException just as a null
            /// one does.
            /// </summary>
            public class NetworkSoundsPlayedEvent : Event<string> {
                public int[] ElementIds;

                public override string Name {
                    get { return Model.Events.NetworkSoundsPlayed; }
                }

                internal NetworkSoundsPlayedEvent(string alias, int[] elements, Player initiatedBy) {
                    if (string.IsNullOrEmpty(alias)) throw new ArgumentNullException("alias");
                    InitiatedBy = initiatedBy;
                    ElementIds = elements;

                    Args = alias;
                }
            }

            public class DeckShuffledEvent : Event<Deck> {
                public override string Name {
                    get { return Model.Events.DeckShuffled; }
                }

                internal DeckShuffledEvent(Deck deck, Player initiatedBy) {
                    if (deck == null) throw new ArgumentNullException("deck");
                    InitiatedBy = initiatedBy;

                    Args = deck;
                }
            }

            /// <summary>
            /// Elements lists the elements pushed in this operation and is kept apart from the deck
            /// payload. It is not checked and may be null.
            /// </summary>
            public class DeckPushedEvent : Event<Deck> {
                public override string Name {
                    get { return Model.Events.DeckPushed; }
                }

                internal DeckPushedEvent(Deck deck, Element[] elements, Player initiatedBy) {
                    if (deck == null) throw new ArgumentNullException("deck");
                    InitiatedBy = initiatedBy;

                    Args = deck;
                    Elements = elements;
                }

                public Element[] Elements { get; private set; }
            }

            public class DeckPopEvent : Event<Deck> {
                public override string Name {
                    get { return Model.Events.DeckPop; }
                }

                internal DeckPopEvent(Deck deck, Element[] elements, Player initiatedBy) {
                    if (deck == null) throw new ArgumentNullException("deck");
                    InitiatedBy = initiatedBy;

                    Args = deck;
                    Elements = elements;
                }

                public Element[] Elements { get; private set; }
            }

            /// <summary>
            /// TemporaryId is the id the deck had before ValidateDeckAction replaced it with the
            /// valid one. Listeners use it to find anything still keyed by the old id.
            /// </summary>
            public class DeckValidatedEvent : Event<Deck> {
                public int TemporaryId { get; set; }

                public override string Name {
                    get { return Model.Events.DeckValidate; }
                }

                internal DeckValidatedEvent(Deck deck, Player initiatedBy, int temporaryId) {
                    if (deck == null) throw new ArgumentNullException("deck");
                    InitiatedBy = initiatedBy;
                    TemporaryId = temporaryId;

                    Args = deck;
                }
            }

            /// <summary>
            /// Queued by InvalidateLocalDeck before the deck is removed. TemporaryId equals the id
            /// under which the deck was found.
            /// </summary>
            public class DeckInvalidateEvent : Event<Deck> {
                public override string Name {
                    get { return Model.Events.DeckInvalidate; }
                }

                internal DeckInvalidateEvent(Deck deck, Player initiatedBy, int temporaryId) {
                    if (deck == null) throw new ArgumentNullException("deck");
                    InitiatedBy = initiatedBy;

                    Args = deck;
                    TemporaryId = temporaryId;
                }

                public int TemporaryId { get; private set; }
            }

            /// <summary>
            /// Same shape as the deck push and pop events, but for any ContainerBase. The moved
            /// elements are in Elements beside the container.
            /// </summary>
            public class ContainerPushedEvent : Event<ContainerBase> {
                public override string Name {
                    get { return Model.Events.ContainerPushed; }
                }

                internal ContainerPushedEvent(ContainerBase container, Element[] elements, Player initiatedBy) {
                    if (container == null) throw new ArgumentNullException("container");
                    InitiatedBy = initiatedBy;

                    Args = container;
                    Elements = elements;
                }

                public Element[] Elements { get; private set; }
            }

            public class ContainerPopEvent : Event<ContainerBase> {
                public override string Name {
                    get { return Model.Events.ContainerPop; }
                }

                internal ContainerPopEvent(ContainerBase container, Element[] elements, Player initiatedBy) {
                    if (container == null) throw new ArgumentNullException("container");
                    InitiatedBy = initiatedBy;

                    Args = container;
                    Elements = elements;
                }

                public Element[] Elements { get; private set; }
            }

            /// <summary>
            /// The initiator is optional and defaults to null, for status changes that no player
            /// started.
            /// </summary>
            public class GameStatusChangedEvent : Event<Game> {
                public override string Name {
                    get { return Model.Events.GameStatusChanged; }
                }

                internal GameStatusChangedEvent(Game game, Player initiatedBy = null) {
                    if (game == null) throw new ArgumentNullException("game");

                    Args = game;
                    InitiatedBy = initiatedBy;
                }
            }

            /// <summary>
            /// The load lifecycle events all carry the model. ModelLoaded is queued at the end of a
            /// setup load, or of an element load with sendModelLoaded set, and
            /// StartConnectionProcessor waits for it. ModelEmpty is raised by ClearElements and by
            /// the reload helpers.
            /// </summary>
            public class ModelLoadStartEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ModelLoadStart; }
                }

                internal ModelLoadStartEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            public class ModelLoadAbortedEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ModelLoadAborted; }
                }

                internal ModelLoadAbortedEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            public class ModelLoadedEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ModelLoaded; }
                }

                internal ModelLoadedEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            public class ModelEmptyEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ModelEmpty; }
                }

                internal ModelEmptyEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            public class ModelUnloadRresourcesEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ModelUnloadResources; }
                }

                internal ModelUnloadRresourcesEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            /// <summary>
            /// Writes a debug log line as soon as it is constructed. GetNearestServerAddressAction
            /// raises it after the lookup, whether that lookup succeeded, failed or was never made.
            /// </summary>
            public class SuggestedServerAquiredEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.SuggestedServerAquired; }
                }

                internal SuggestedServerAquiredEvent(Model model, Player initiatedBy) {
                    if (model == null) throw new ArgumentNullException("model");

                    Config.Instance.Log.Debug("SuggestedServerAquiredEvent");

                    InitiatedBy = initiatedBy;

                    Args = model;
                }
            }

            /// <summary>
            /// Queued by RefreshPlayerProperties for every join and every refresh of a player
            /// already known, so listeners may see it more than once per player.
            /// </summary>
            public class PlayerJoinedEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.PlayerJoined; }
                }

                internal PlayerJoinedEvent(Player player) {
                    if (player == null) throw new ArgumentNullException("player");

                    Args = player;
                }
            }

            public class PlayerLeftEvent : Event<Player> {
                public override string Name {
                    get { return Model.Events.PlayerLeft; }
                }

                internal PlayerLeftEvent(Player player) {
                    if (player == null) throw new ArgumentNullException("player");

                    Args = player;
                }
            }

            /// <summary>
            /// Uses the PlayerEnteredGame constant without the class prefix. It resolves to the
            /// same key because the class is nested in Events.
            /// </summary>
            public class PlayerEnteredGameEvent : Event<Player> {
                public override string Name {
                    get { return PlayerEnteredGame; }
                }

                internal PlayerEnteredGameEvent(Player player) {
                    if (player == null) throw new ArgumentNullException("player");

                    Args = player;
                }
            }

            public class PlayersScoreChangedEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.PlayersScoreChanged; }
                }

                internal PlayersScoreChangedEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");

                    Args = model;
                }
            }

            /// <summary>
            /// LeavePlayer raises this synchronously with Raise, so handlers run before the player
            /// can be removed from the list.
            /// </summary>
            public class SeatUpdatedEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.SeatUpdated; }
                }

                internal SeatUpdatedEvent(Seat seat) {
                    if (seat == null) throw new ArgumentNullException("seat");

                    Args = seat;
                }
            }

            /// <summary>
            /// Queued at the end of InitializeSeats, after players have been matched to the updated
            /// seats.
            /// </summary>
            public class SeatsRefreshedEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.SeatsRefreshed; }
                }

                internal SeatsRefreshedEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");

                    Args = model;
                }
            }

            public class SeatHandUpdatedEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.SeatHandUpdated; }
                }

                internal SeatHandUpdatedEvent(Seat seat) {
                    if (seat == null) throw new ArgumentNullException("seat");

                    Args = seat;
                }
            }

            /// <summary>
            /// The seat camera events accept a null seat; no check is made.
            /// </summary>
            public class SeatUpdateCameraEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.SeatUpdateDefaultCamera; }
                }

                internal SeatUpdateCameraEvent(Seat seat) {
                    Args = seat;
                }
            }

            public class SeatGoToCameraEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.SeatGoToDefaultCamera; }
                }

                internal SeatGoToCameraEvent(Seat seat) {
                    Args = seat;
                }
            }

            public class SeatGoToLastCameraEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.SeatGoToLastCamera; }
                }

                internal SeatGoToLastCameraEvent(Seat seat) {
                    Args = seat;
                }
            }

            public class SeatRequestColorChangeEvent : Event<Seat> {
                public override string Name {
                    get { return SeatRequestColorChange; }
                }
                internal SeatRequestColorChangeEvent(Seat seat) {
                    Args = seat;
                }
            }

            public class ElementsTransferToTableEvent : Event<KeyValuePair<Player, int[]>> {
                public override string Name {
                    get { return Model.Events.ElementsTransferToTable; }
                }

                internal ElementsTransferToTableEvent(KeyValuePair<Player, int[]> elements) {
                    Args = elements;
                }
            }

            public class ElementsStartTransferToTableEvent : Event<KeyValuePair<Player, int[]>> {
                public override string Name {
                    get { return Model.Events.ElementsStartTransferToTable; }
                }

                internal ElementsStartTransferToTableEvent(KeyValuePair<Player, int[]> elements) {
                    Args = elements;
                }
            }

            /// <summary>
            /// Through params, one or many messages may be passed; the payload is always an array.
            /// </summary>
            public class ChatMessageRecievedEvent : Event<ChatMessage[]> {
                public override string Name {
                    get { return Model.Events.ChatMessageRecieved; }
                }

                internal ChatMessageRecievedEvent(params ChatMessage[] messages) {
                    Args = messages;
                }
            }

            public class ChatLogLoadedEvent : Event<ChatMessage[]> {
                public override string Name {
                    get { return Model.Events.ChatLogLoaded; }
                }

                internal ChatLogLoadedEvent(params ChatMessage[] messages) {
                    Args = messages;
                }
            }

            public class SystemNotificationEvent : Event<SystemNotificationData> {
                public SystemNotificationEvent(SystemNotificationCode code, params object[] values) {
                    Args = new SystemNotificationData(code, values);
                }

                public override string Name {
                    get { return Model.Events.SystemNotificationRaised; }
                }
            }

            /// <summary>
            /// The error events carry the temporary element id widened to long. LoadElementAction
            /// passes its _temporarlyModelId, which is negative for elements still waiting for a
            /// persistent id.
            /// </summary>
            public class LoadElementErrorEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.ElementLoadingError; }
                }

                internal LoadElementErrorEvent(long elementId, Player initiatedBy) {
                    InitiatedBy = initiatedBy;
                    Args = elementId;
                }
            }

            public class CreateSetupElementErrorEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.CreateSetupElementError; }
                }

                internal CreateSetupElementErrorEvent(long elementId, Player initiatedBy) {
                    InitiatedBy = initiatedBy;
                    Args = elementId;
                }
            }

            public class ExceededRandomElementsNumberEvent : Event<long> {
                public override string Name {
                    get { return Model.Events.ExceededRandomElementsNumber; }
                }

                internal ExceededRandomElementsNumberEvent(long elementId, Player initiatedBy) {
                    InitiatedBy = initiatedBy;
                    Args = elementId;
                }
            }

            /// <summary>
            /// The seat must not be null, but seat.Player may be. An empty seat gives an event with
            /// a null initiator.
            /// </summary>
            public class TextStatusSetEvent : Event<Seat> {
                public override string Name {
                    get { return Model.Events.TextStatusSet; }
                }

                internal TextStatusSetEvent(Seat seat) {
                    if (seat == null) throw new ArgumentNullException("seat");
                    InitiatedBy = seat.Player;
                    Args = seat;
                }
            }

            public class SetAfkStatusEvent : Event<Seat> {
                public override string Name {
                    get { return AfkStatusSet; }
                }

                internal SetAfkStatusEvent(Seat seat) {
                    if (seat == null) throw new ArgumentNullException("seat");
                    InitiatedBy = seat.Player;
                    Args = seat;
                }
            }

            public class UpdateTurnbasedEvent : Event<Seat> {
                public override string Name {
                    get { return UpdateTurnbased; }
                }

                internal UpdateTurnbasedEvent(Seat seat) {
                    if (seat == null) throw new ArgumentNullException("seat");
                    InitiatedBy = seat.Player;

                    Args = seat;
                }
            }

            /// <summary>
            /// Always attributed to the current player, since table settings are set locally.
            /// </summary>
            public class TableSettingsSetEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.TableSettingsSet; }
                }

                internal TableSettingsSetEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");
                    InitiatedBy = model.CurrentPlayer;
                    Args = model;
                }
            }

            public class ShowRulesEvent : Event<Model> {
                public override string Name {
                    get { return Model.Events.ShowRules; }
                }

                internal ShowRulesEvent(Model model) {
                    if (model == null) throw new ArgumentNullException("model");
                    Args = model;
                }
            }
        }

        /// <summary>
        /// Reads the setup's stored camera JSON. The getter returns null when no setup is loaded or
        /// when the string is null or empty, and otherwise deserialises it with FromJson.
        /// </summary>
        public Ralvitra.Services.Model.CameraSettings ZeroCamera {
            get {
                if (Setup == null) return null;

                return string.IsNullOrEmpty(Setup.ZeroCamera) ? null : Setup.ZeroCamera.FromJson();
            }

            // Needs Setup to be non-null: the value is serialised with ToJson and written straight
            // into Setup.ZeroCamera.
            set {
                Setup.ZeroCamera = value.ToJson();
            }
        }

        /// <summary>
        /// Set only by the static constructor. The instance constructor reads it to reject a second
        /// construction.
        /// </summary>
        internal static Model Instance {
            get;
            private set;
        }

        /// <summary>
        /// Reserves a fresh negative temporary id, loads the element with a notification, and does
        /// not queue ModelLoaded. The temporary id is returned so the caller can track the element
        /// before it has a persistent id. In Setup mode, that negative id makes LoadElementAction
        /// request a persistent id first.
        /// </summary>
        public int AddElement(long elementId, Vector3 position, Vector3 rotation) {
            return AddElementInternal(GenerateTemporarlyElementId(), elementId, position, rotation, true, false);
        }

        /// <summary>
        /// Uses the element id, cast to int, as the temporary id. Position and rotation are null,
        /// so the element keeps its default state. Notification is off, and ModelLoaded is queued
        /// when the load finishes. The returned value is the same cast id.
        /// </summary>
        public int LoadPreview(long elementId)
        {
            LoadModel(ModelMode.Preview, elementId, new LoadElementAction(this, elementId, (int)elementId, null, null, false, true));
            return (int)elementId;
        }

        /// <summary>
        /// Each Load method picks a mode and a content action and passes both to LoadModel. The
        /// content action runs only after the connection has joined.
        /// </summary>
        public void LoadSetup(long setupId)
        {
            LoadModel(ModelMode.Setup, setupId, new LoadSetupAction(this, setupId));
        }

        public void LoadTable(long tableId)
        {
            LoadModel(ModelMode.Game, tableId, new LoadTableAction(this, tableId));
        }

        /// <summary>
        /// Demo and DemoGame both use LoadDemoTableAction. Only Demo passes the reload flag
        /// through; DemoGame always passes false.
        /// </summary>
        public void LoadDemo(long tableId, bool reload = false) {
            LoadModel(ModelMode.Demo, tableId, new LoadDemoTableAction(this, tableId, reload));
        }
        public void LoadDemoTable(long tableId) {
            LoadModel(ModelMode.DemoGame, tableId, new LoadDemoTableAction(this, tableId, false));
        }

        /// <summary>
        /// The lookup ends in a SuggestedServerAquiredEvent. With anotherTable set, it then loads
        /// the content again through LoadAnotherTable.
        /// </summary>
        public void GetNearestServerAddress(long contentId, bool anotherTable = false) {
            new GetNearestServerAddressAction(this, contentId, anotherTable).Execute();
        }

        /// <summary>
        /// The connection service is terminated first. Forgetting the patched manifests stops
        /// CreateByResource from patching elements built later. Clear then resets the content.
        /// Disconnect, by contrast, leaves all model state in place.
        /// </summary>
        public void Unload()
        {
            _connectionService.Terminate();
            _patchedManifests = null;
            Clear();
        }

        public void Disconnect()
        {
            _connectionService.Disconnect();
        }

        /// <summary>
        /// Re-runs the same action object with the stored mode and content id. After Unload or
        /// Clear, ContentId is null, so this does nothing.
        /// </summary>
        internal void Reload()
        {
            Config.Instance.Log.DebugFormat("Model->Reload: last action '{0}', content is '{1}'", _lastLoadAction, ContentId);

            if (ContentId.HasValue && _lastLoadAction != null)
            {
                Config.Instance.Log.DebugFormat("Model->Reload: {0}:{1}", Mode, ContentId);
                LoadModel(Mode, (long)ContentId, _lastLoadAction);
            }
        }

        /// <summary>
        /// Raises ModelEmpty and ModelUnloadResources synchronously so listeners drop their views
        /// before the reload. Reload then clears again through LoadModel, which raises ModelEmpty a
        /// second time from ClearElements.
        /// </summary>
        public void ReloadCurrentTable() {
            EventManager.Instance.Raise(new Events.ModelEmptyEvent(this, CurrentPlayer));

            EventManager.Instance.Raise(new Events.ModelUnloadRresourcesEvent(this, CurrentPlayer));

            Reload();
        }

        /// <summary>
        /// Same two events as ReloadCurrentTable, but it unloads instead of reloading. Unload
        /// leaves ContentId null, so the log line shows null content and a later Reload does
        /// nothing; new content must be loaded through a Load method.
        /// </summary>
        public void PrepareTableForReload() {
            EventManager.Instance.Raise(new Events.ModelEmptyEvent(this, CurrentPlayer));

            EventManager.Instance.Raise(new Events.ModelUnloadRresourcesEvent(this, CurrentPlayer));

            Unload();

            Config.Instance.Log.DebugFormat("Model->Reload: last action '{0}', content is '{1}'", _lastLoadAction, ContentId);
        }

        /// <summary>
        /// Only sets the mode and starts the server lookup. With anotherTable true, the lookup's
        /// completion calls LoadAnotherTable with this mode and content id.
        /// </summary>
        public void LoadSteamOsxTable(ModelMode mode, long contentId) {
            Mode = mode;

            GetNearestServerAddress(contentId, true);
        }

        /// <summary>
        /// Dispatches on mode to the matching Load method. Any mode not listed, such as Undefined,
        /// loads nothing, and only the log line runs.
        /// </summary>
        public void LoadAnotherTable(ModelMode mode, long contentId, bool reload = false) {
            switch (mode) {
                case ModelMode.Demo:
                    LoadDemo(contentId, reload);
                    break;
                case ModelMode.DemoGame:
                    LoadDemoTable(contentId);
                    break;
                case ModelMode.Game:
                    LoadTable(contentId);
                    break;
                case ModelMode.Preview:
                    LoadPreview(contentId);
                    break;
                case ModelMode.Setup:
                    LoadSetup(contentId);
                    break;
            }

            Config.Instance.Log.DebugFormat("Model->Reload: {0}:{1}", Mode, ContentId);
        }

        /// <summary>
        /// The order matters: Clear sets ContentId to null and uninstalls both handlers, so mode,
        /// id and action must be stored, and the handlers installed, after it. The action is kept
        /// in _lastLoadAction so that Reload can replay it.
        /// </summary>
        private void LoadModel(ModelMode mode, long contentId, IAction action) {
            Clear();
            
            Mode = mode;
            ContentId = contentId;
            _lastLoadAction = action;

            _authHandler.Install(this);
            _sessionLimitsHandler.Install(this);

            new LoadModelAction(this, _lastLoadAction).Execute();
        }

        /// <summary>
        /// Chat logs exist only for Demo, Game and DemoGame content with a known id. In any other
        /// case the call only logs and returns.
        /// </summary>
        public void LoadChatLog()
        {
            if (!ContentId.HasValue ||
                (Mode != ModelMode.Demo && Mode != ModelMode.Game && Mode != ModelMode.DemoGame))
            {
                Config.Instance.Log.DebugFormat("LoadChatLog command abort. ContentId {0}, Mode {1}",
                    ContentId, Mode);
                return;
            }

            new Actions.LoadChatLogAction(ContentId.Value, this).Execute();
        }

        /// <summary>
        /// Returns the live internal list, so changes made through it bypass the events that
        /// AddElementInternal and RemoveElementInternal raise.
        /// </summary>
        public IList<Element> Elements
        {
            get
            {
                return elements;
            }
        }

        /// <summary>
        /// Returns the live players list itself, not a copy.
        /// </summary>
        public List<Player> Players
        {
            get
            {
                using (_lockPlayers.Read())
                {
                    return players;
                }
            }
        }

        /// <summary>
        /// Returns the live seats list. The seat methods below keep it in step with player seats by
        /// calling UpdatePlayersSeats.
        /// </summary>
        public IList<Seat> Seats
        {
            get
            {
                return seats;
            }
        }

        /// <summary>
        /// Mode and ContentId are set by LoadModel, SetMode and SetContentId. Clear sets ContentId
        /// to null but leaves Mode unchanged.
        /// </summary>
        public ModelMode Mode { get; private set; }
        public long? ContentId { get; private set; }

        public long? HostUserId { get; internal set; }
        public string HostUserName { get; internal set; }

        public ModelInfo Info { get; internal set; }
        public SetupInfo Setup { get; internal set; }

        /// <summary>
        /// Table and GameSkybox also appear in Elements. These properties point at the single
        /// element of each kind, and RemoveElementInternal, ClearElements and Clear reset them to
        /// null.
        /// </summary>
        public Table Table { get; internal set; }
        public GameSkybox GameSkybox { get; internal set; }

        /// <summary>
        /// InitializeGame replaces this, disposing the previous game, and Clear disposes it and
        /// sets it to null.
        /// </summary>
        public Game CurrentGame { get; private set; }

        public TurnControl TurnControl { get; private set; }

        /// <summary>
        /// The same Player object for the model's lifetime. ClearPlayers resets its network fields
        /// instead of removing it.
        /// </summary>
        public Player CurrentPlayer { get; private set; }

        public long SteamLobbyId { get; set; }

        /// <summary>
        /// False when there are no seats, or when no seat reports HasPlayer.
        /// </summary>
        public bool HasPlayersOnseats
        {
            get
            {
                if (Seats == null) return false;

                return Seats.Any(s => s.HasPlayer());
            }
        }

        /// <summary>
        /// Forwards to the connection service, which receives no other periodic call from this
        /// class.
        /// </summary>
        public void Update()
        {
            _connectionService.Update();
        }

        #endregion

        #region 

        /// <summary>
        /// All elements on the table in the order they were added, including Table and GameSkybox.
        /// </summary>
        private readonly List<Element> elements = new List<Element>();
        /// <summary>
        /// Negative temporary ids handed out by GenerateTemporarlyElementId. An id stays reserved
        /// until RemoveElementInternal frees it, so it is not handed out twice while its element is
        /// pending or present.
        /// </summary>
        private readonly List<int> _temporarlyElementsId = new List<int>();

        private readonly List<Seat> seats = new List<Seat>();

        /// <summary>
        /// Taken for writing in JoinNetworkPlayer, JoinPlayer and when LeavePlayer removes a
        /// player, and for reading in the Players getter.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockPlayers = new ReaderWriterLockSlim();
        private readonly List<Player> players = new List<Player>();

        /// <summary>
        /// Both handlers are installed for each load in LoadModel and uninstalled in Clear.
        /// </summary>
        private readonly AuthHandler _authHandler = new AuthHandler();
        private readonly SessionLimitsHandler _sessionLimitsHandler = new SessionLimitsHandler();

        /// <summary>
        /// Starts true and is set to false by NotifyPlayers. Nothing in Model sets it back, so
        /// GameEnterAction runs at most once per model lifetime.
        /// </summary>
        private bool _firstStart = true;

        /// <summary>
        /// Template manifest for deck elements, taken from the first Decks-type manifest in a setup
        /// response. AddDeckInternal throws when it is null, and the deck builders copy its fields
        /// into a new manifest.
        /// </summary>
        internal ManifestInfo DeckManifest { get; set; }

        /// <summary>
        /// Created on the first load by the connection factory and reused by later loads. Clear
        /// does not reset it.
        /// </summary>
        internal GameConnection Connection {
            get; set;
        }

        /// <summary>
        /// Replaced by a new provider on every LoadModelAction.Execute.
        /// </summary>
        public GameStateProvider StateProvider {
            get; internal set;
        }

        private IAction _lastLoadAction;
        private ManifestInfo[] _patchedManifests;
        private readonly Net.ConnectionService _connectionService;

        /// <summary>
        /// Iterates over a snapshot, so the list can change while each element is detached without
        /// breaking enumeration. Seats are emptied and players re-matched to seats, the Table and
        /// GameSkybox shortcuts are dropped, and ModelEmpty is raised synchronously.
        /// </summary>
        internal void ClearElements() {
            foreach (var element in elements.ToArray())
                element.Model = null;

            elements.Clear();

            foreach (var seat in seats)
                seat.ClearElements();

            UpdatePlayersSeats();

            GameSkybox = null;
            Table = null;

            EventManager.Instance.Raise(new Events.ModelEmptyEvent(this, CurrentPlayer));
        }

        /// <summary>
        /// Changes the mode without clearing or loading. LoadSteamOsxTable shows the pattern of
        /// setting the mode before a lookup that loads later.
        /// </summary>
        public void SetMode(ModelMode mode) {
            Mode = mode;
        }

        public void SetContentId(long contentId) {
            ContentId = contentId;
        }

        /// <summary>
        /// Returns -1 when there is no connection. Otherwise the connection supplies the id.
        /// </summary>
        public int GetScoringMasterId() {
            if (Connection != null)
                return Connection.GetScoringMasterId();
            return -1;
        }

        public void ClearScoringMaster() {
            if (Connection != null)
                Connection.ClearScoringMaster();
        }

        /// <summary>
        /// The order is: handlers off, ids and info reset, game disposed, seats disposed and
        /// removed, players' seat links cleared, elements cleared, and non-current players dropped.
        /// Elements are cleared after seats, so ClearElements iterates an already empty seat list.
        /// </summary>
        private void Clear()
        {
            _authHandler.Uninstall();
            _sessionLimitsHandler.Uninstall();

            ContentId = null;
            DeckManifest = null;
            Info = null;

            GameSkybox = null;
            Table = null;

            if (CurrentGame != null)
            {
                Config.Instance.Log.Warn("<color=red>Clear </color>: <color=orange>_currentGame.Dispose() </color>");
                CurrentGame.Dispose();
                CurrentGame = null;
            }

            foreach (var seat in seats.ToArray())
                seat.Dispose();

            seats.Clear();
            UpdatePlayersSeats();

            ClearElements();
            ClearPlayers();
        }

        /// <summary>
        /// Iterates over a copy because players are removed inside the loop. The current player is
        /// kept but reset to offline, not master, NetworkId -1 and SteamId 0, so
        /// InitializeMasterClient does not treat it as online until it joins again.
        /// </summary>
        private void ClearPlayers()
        {
            foreach (var player in players.ToArray())
            {
                if (ReferenceEquals(CurrentPlayer, player))
                {
                    player.Status = PlayerStatus.Offline;
                    player.IsMaster = false;
                    player.NetworkId = -1;
                    player.SteamId = 0;
                    continue;
                }

                this.players.Remove(player);
                player.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when the AbleInteract check on the model fails. Otherwise the sound action
        /// runs.
        /// </summary>
        public void PlayNetworkSounds(string alias, Element[] elements)
        {
            if (!this.AbleInteract()) return;

            new Actions.PlayNetworkSoundsAction(this, alias, elements).Execute();
        }

        /// <summary>
        /// Queues UpdateTurnbased only when the current player has a seat. An unseated player gets
        /// no turn update.
        /// </summary>
        public void UpdateTurnControl(TurnActionSource actionSource = TurnActionSource.Unknown)
        {
            if (CurrentPlayer == null) return;

            if (CurrentPlayer.Seat != null)
                EventManager.Instance.Queue(new Events.UpdateTurnbasedEvent(CurrentPlayer.Seat));
        }

        /// <summary>
        /// Without a connection, this only writes the log line. With one, it starts the connection,
        /// runs the one-time game-enter action, and queues a turn update.
        /// </summary>
        public void Start()
        {

            Config.Instance.Log.Info("<color=red>Model </color>: Start()");
            if (Connection != null)
            {
                Config.Instance.Log.Info("<color=red>Model </color>: Connection.Start()");
                Connection.Start();

                NotifyPlayers();

                UpdateTurnControl();
            }
        }

        /// <summary>
        /// An empty string is logged and ignored. A parse failure is logged and rethrown, so the
        /// caller sees the exception and no manifest is stored.
        /// </summary>
        public void ParsePatchManifest(string manifest)
        {
            if (String.IsNullOrEmpty(manifest))
            {
                Config.Instance.Log.Error("Received empty bundled manifest.");
                return;
            }

            try
            {
                PatchManifests(Config.Instance.JsonConverter.To<ManifestInfo[]>(manifest));
                Config.Instance.Log.Debug("Manifest successfully patched.");
            } catch(Exception ex) {
                Config.Instance.Log.ErrorFormat("Error parsing manifest on patching. Error: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Each element is patched with the first manifest whose ElementId matches its own
        /// manifest, and elements without a match stay as they are. The array is then stored so
        /// that CreateByResource patches elements created later. An empty or null array leaves the
        /// stored manifests unchanged.
        /// </summary>
        private void PatchManifests(ManifestInfo[] manifests)
        {
            if (manifests == null || manifests.Length == 0) return;

            var elementsForPatch = new List<Element>();
            elementsForPatch.AddRange(Elements);
            if (Table != null) elementsForPatch.Add(Table);
            if (GameSkybox != null) elementsForPatch.Add(GameSkybox);

            foreach (var element in elementsForPatch)
            {
                var manifest = manifests.FirstOrDefault(e => e.ElementId == element.Manifest.ElementId);
                if (manifest!= null)
                    element.PatchManifest(manifest);
            }

            _patchedManifests = manifests;
        }

        public void Reconnect()
        {
            _connectionService.Reconnect();
        }

        /// <summary>
        /// Only the master client syncs the table, and only in Game or DemoGame mode.
        /// </summary>
        public void Synchronize()
        {
            if (CurrentPlayer.IsMaster && (Mode == ModelMode.Game || Mode == ModelMode.DemoGame))
                new Actions.SyncTableAction(this).Execute();
        }

        /// <summary>
        /// Guarded by _firstStart, so repeated Start calls send the game-enter action only once.
        /// </summary>
        private void NotifyPlayers()
        {
            if (!_firstStart) return;

            _firstStart = false;

            new Actions.GameEnterAction(this).Execute();
        }

        /// <summary>
        /// Requires DeckManifest. LoadDeckAction either builds the deck at once, when modelId is
        /// not negative, or first asks for a persistent id. The returned id is the modelId that was
        /// passed in.
        /// </summary>
        internal int AddDeckInternal(int modelId, int[] elements, Vector3 position, Vector3 rotation, byte bottomFace,
            bool sendNotification, Player initiatedBy) {
            if (DeckManifest == null) throw new ApplicationException("Manifest for deck is not loaded.");
            
            new LoadDeckAction(
                this,
                elements,
                modelId,
                position,
                rotation,
                bottomFace,
                sendNotification,
                initiatedBy
                ).Execute();
            
            // Deselection runs right away, even when the deck is still waiting for an id from the
            // API.
            new Actions.DeselectElementsAction(this.ElementsById(elements)).Execute();

            return modelId;
        }

        /// <summary>
        /// Reserves a negative temporary id, builds the deck locally through
        /// MasterCreateDeckAction, and returns the temporary id. ValidateLocalDeck or
        /// InvalidateLocalDeck later settles that id.
        /// </summary>
        public int RequestCreateDeck(int[] elements, Vector3 position, Vector3 rotation, byte bottomFace) {
            var tempId = GenerateTemporarlyElementId();

            new MasterCreateDeckAction(this, elements, tempId, position, rotation, bottomFace).Execute();

            return tempId;
        }

        /// <summary>
        /// Every element listed in the deck state loses its deck id. The deck is removed, and
        /// DeckInvalidate queued, only when at least one such element exists. A deck whose listed
        /// elements are all gone stays in place.
        /// </summary>
        internal void InvalidateLocalDeck(int temporaryId) {
            Config.Instance.Log.Info("Remove deck on master: " + CurrentPlayer.IsMaster);
            var deck = this.ElementById(temporaryId) as Deck;
            if (deck == null) return;

            var nested = Elements.Where(e => deck.DeckState.Elements.Contains(e.Id)).ToArray();
            foreach(var n in nested) {
                n.State.DeckId = null;
            }
            if (nested.Length > 0) {
                foreach (var n in nested)
                    n.IsInTempDeck = false;

                EventManager.Instance.Queue(new Events.DeckInvalidateEvent(deck, CurrentPlayer, temporaryId));
                RemoveElementInternal(deck);
            }
        }

        /// <summary>
        /// Clears the temporary-deck flag on the listed elements, then ValidateDeckAction moves the
        /// deck and its elements to validId. A missing deck is ignored.
        /// </summary>
        internal void ValidateLocalDeck(int temporaryId, int validId)
        {
            var deck = this.ElementById(temporaryId) as Deck;
            if (deck == null) return;

            var nested = this.ElementsById(deck.DeckState.Elements);
            foreach (var n in nested)
                n.IsInTempDeck = false;

            Config.Instance.Log.Info("Validate deck on master: " + CurrentPlayer.IsMaster);
            new ValidateDeckAction(deck, validId).Execute();
        }

        /// <summary>
        /// Returns null when the first listed element is missing. DeckManifest must be set, since
        /// its fields are copied. The deck takes its representation from the first element, so a
        /// deck of cards looks like those cards.
        /// </summary>
        internal Deck CreateLocalDeck(int temporaryId, int? validId, int[] elements, Vector3 position,
                                    Vector3 rotation, byte bottomFace, Player createdBy)
        {
            var first = this.ElementById(elements[0]);
            if (first == null) {
                Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", elements[0]);
                return null;
            }
            
            var deckManifest = new ManifestInfo {
                ElementId = DeckManifest.ElementId,
                ElementName = DeckManifest.ElementName,
                ElementType = DeckManifest.ElementType,
                Sounds = DeckManifest.Sounds,
                Atlases = DeckManifest.Atlases,
                BoundingBox = DeckManifest.BoundingBox,
                Preview = DeckManifest.Preview,
                Representation = first.Manifest.Representation
            };

            // CreateByResource runs this callback before AddElementInternal queues ElementAdded,
            // so listeners see the valid id and the placement. A null position or rotation leaves
            // the default state.
            var deck = AddByResource(deckManifest, temporaryId, createdBy, deckElement => {
                if (validId != null) deckElement.Id = validId.Value;
                if (position != null) deckElement.State.Position = position;
                if (rotation != null) deckElement.State.Rotation = rotation;
                deckElement.State.BottomFace = bottomFace;
            }) as Deck;

            if (deck != null)
            {
                var deckElements = new List<int>(elements.Length);
                // The temporary-deck flag is cleared on every listed element, including those then
                // skipped. Elements marked IsTemporarly are left out of the new deck.
                for (int i = 0; i < elements.Length; i++)
                {
                    var element = this.ElementById(elements[i]);
                    element.IsInTempDeck = false;

                    // Ignore already nested elements
                    if (element.IsTemporarly) continue;

                    element.State.DeckId = deck.Id;
                    deckElements.Add(element.Id);
                }
                // Holds only the adopted ids. Example: elements [7, 8, 9], where 8 is
                // IsTemporarly, give DeckState.Elements [7, 9], and only 7 and 9 get DeckId set.
                deck.DeckState.Elements = deckElements.ToArray();
                return deck;
            }

            return null;
        }

        /// <summary>
        /// Starts an element load under the given model id and returns that id at once. The element
        /// appears later, when the API answers.
        /// </summary>
        internal int AddElementInternal(int modelId, long elementId, Vector3 position, Vector3 rotation, bool sendNotification, bool sendModelLoaded) {
            new LoadElementAction(
                this,
                elementId,
                modelId,
                position,
                rotation,
                sendNotification,
                sendModelLoaded
                ).Execute();
            return modelId;
        }

        /// <summary>
        /// A null element is ignored. Clearing the Table or GameSkybox shortcut first stops them
        /// from pointing at a removed element.
        /// </summary>
        internal void RemoveElementInternal(Element element)
        {
            if (element != null)
            {
                if (element.Manifest.ElementType == GameElementType.Skyboxes)
                    GameSkybox = null;
                else if (element.Manifest.ElementType == GameElementType.GameTables)
                    Table = null;

                elements.Remove(element);
                // Frees the temporary id so GenerateTemporarlyElementId may hand it out again.
                _temporarlyElementsId.Remove(element.TemporarlyId);

                element.Model = null;
                Config.Instance.Log.InfoFormat("RemoveElementInternal element.TemporarlyId {0}", element.TemporarlyId);
                EventManager.Instance.Queue(new Events.ElementRemovedEvent(element, CurrentPlayer));
            }
        }

        /// <summary>
        /// Id 0 is treated as no player and returns null without searching.
        /// </summary>
        internal Player PlayerById(int id)
        {
            if (id == 0) return null;
            return Players.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Adds a new copy of the same element type, shifted by (3, 1, 3). Example: a source at
        /// (10, 0, 5) gives a copy at (13, 1, 8) with the same rotation. A null element adds
        /// nothing.
        /// </summary>
        internal void DuplicateElementInternal(Element element)
        {
            Vector3 offset = new Vector3(3, 1, 3);
            if (element != null) {
                AddElement(element.Manifest.ElementId, element.State.Position + offset, element.State.Rotation);
            }
        }

        /// <summary>
        /// Disposes any previous turn control before replacing it, so only one is active.
        /// </summary>
        internal void InitializeTurnControl(TurnbasedMode mode, TurnbasedStateInfo state)
        {
            if (TurnControl != null)
                TurnControl.Dispose();

            Config.Instance.Log.DebugFormat("Initialize Turn Control");
            TurnControl = new TurnControl(this, mode, state);
        }

        /// <summary>
        /// Stores info and setup, disposes the previous game, and creates a new one from the rules,
        /// party id, status and scores. In Demo mode it also elects the master at once, since
        /// InitializeMasterClient makes the current player master in that mode.
        /// </summary>
        internal void InitializeGame(ModelInfo info, SetupInfo setup, GameRulesInfo rules, int? gamePartyId, GamePartyStatus gamePartyStatus, DateTime statusModificationTimeUtc, GamePartyScore[] scores)
        {
            Info = info;
            Setup = setup;

            if (CurrentGame != null) CurrentGame.Dispose();

            Config.Instance.Log.DebugFormat("InitializeGame: partyId {0}, gamePartyStatus {1}",
                gamePartyId, gamePartyStatus);
            CurrentGame = new Game(this, rules, gamePartyId, gamePartyStatus, statusModificationTimeUtc, scores);

            if (Mode == ModelMode.Demo) InitializeMasterClient();
        }

        internal void InitializeSeats(GameTableSeat[] seats)
        {
            if (seats == null) seats = new GameTableSeat[0];

            // This list starts with all incoming seats. Each seat that matches an existing local
            // seat is taken out, so whatever is left is the set of seats to add.
            var seatsToAdd = seats.ToList();
            // Sorting by position means new seats are added in ascending position order.
            seatsToAdd.Sort((seat1, seat2) => seat1.Position.CompareTo(seat2.Position));

            // Walks backward so that RemoveAt does not shift seats the loop has yet to visit. A
            // local seat whose position is missing from the incoming list is removed and disposed.
            for (int i = this.seats.Count - 1; i >= 0; i--)
            {
                var modelSeat = this.seats[i];

                var seat = seats.FirstOrDefault(s => s.Position == modelSeat.PositionNo);
                if (seat == null)
                {
                    this.seats.RemoveAt(i);
                    modelSeat.Dispose();
                }
                else
                {
                    // Before the seat's presets are overwritten with the incoming cameras, the
                    // seated player receives the seat's previous presets.
                    if (modelSeat.Player != null)
                        modelSeat.Player.CameraPresets = modelSeat.CameraPresets;

                    modelSeat.Color = seat.Color;
                    modelSeat.PlayerId = seat.PlayerId;
                    modelSeat.CameraPresets = seat.Cameras;
                    modelSeat.TurnTimeTotal = seat.TurnTimeTotal;

                    // A matched incoming seat is taken out of seatsToAdd, so only positions with
                    // no local seat remain for AddSeat.
                    seatsToAdd.Remove(seat);
                }
            }

            foreach (var seat in seatsToAdd)
            {
                AddSeat(
                    seat.Position, 
                    seat.Color, 
                    seat.DefaultCamera.FromJson(),
                    seat.Cameras, 
                    seat.TurnTimeTotal, 
                    seat.PlayerId
                );
            }

            UpdatePlayersSeats();

            EventManager.Instance.Queue(new Events.SeatsRefreshedEvent(this));
        }

        /// <summary>
        /// Each player gets the first seat whose PlayerId equals the player's Id, or null when
        /// there is none. This is the only place where Player.Seat is linked from the seat list.
        /// </summary>
        internal void UpdatePlayersSeats()
        {
            foreach (var player in players)
            {
                var playerSeat = seats.FirstOrDefault(s => s.PlayerId == player.Id);

                player.SetSeat(playerSeat);
            }
        }

        /// <summary>
        /// Later seats move down one position to close the gap. Example: positions 1, 2, 3, 4 with
        /// seat 2 removed become 1, 2, 3, where the old 3 is now 2 and the old 4 is now 3.
        /// </summary>
        internal void RemoveSeat(Seat seat)
        {
            int seatPosition = seat.PositionNo;
            seats.Remove(seat);
            seat.Dispose();

            foreach (var s in seats.Where(s => s.PositionNo > seatPosition))
                s.PositionNo--;

            UpdatePlayersSeats();
        }

        /// <summary>
        /// At most 8 seats are allowed. The new seat takes the first unused colour in enum order,
        /// never Unknown, and the position after the current highest one. Max throws if there are no
        /// seats at all, and colors[0] throws if every colour other than Unknown is already used.
        /// </summary>
        internal Seat AddNewSeat()
        {
            if (seats.Count == 8)
                return null;

            var usedColors = seats.Select(s => s.Color).ToList();
            var availableColors = Enum.GetValues(typeof(SeatColor)).Cast<SeatColor>();
            var colors = availableColors.Where(c => !usedColors.Contains(c) && c != SeatColor.Unknown).ToArray();
            var color = colors[0];
            var position = seats.Max(s => s.PositionNo) + 1;

            // The new seat has a default camera, nine empty preset slots, no turn time and no
            // player.
            var seat = AddSeat(position, color, new CameraSettings(), new CameraSettings[9], 0, null);
            UpdatePlayersSeats();

            return seat;
        }

        /// <summary>
        /// Reuses the seat at this position when one exists, so calling twice for the same position
        /// updates that seat instead of adding another. Colour, player, cameras and turn time are
        /// always overwritten, and players are re-matched to seats.
        /// </summary>
        internal Seat AddSeat(int position, SeatColor color, CameraSettings defaultCamera, CameraSettings[] cameraPresets, long turnTimeTotal, int? playerId = null)
        {
            var seat = seats.FirstOrDefault(s => s.PositionNo == position);
            if (seat == null)
            {
                seat = new Seat { Model = this, PositionNo = position };
                seat.Init();

                seats.Add(seat);
                Config.Instance.Log.DebugFormat("Seat '{0}' (position: '{1}', player: '{2}') added.", color, position, playerId);
            }


            seat.Color = color;
            seat.PlayerId = playerId;
            seat.DefaultCamera = defaultCamera;
            seat.CameraPresets = cameraPresets;
            seat.TurnTimeTotal = turnTimeTotal;

            UpdatePlayersSeats();

            return seat;
        }

        /// <summary>
        /// Picks the Element subclass from the manifest type and returns null for unsupported
        /// types. Nothing is added to the model here; AddByResource and AddElementInternal do that.
        /// </summary>
        internal Element CreateByResource(ManifestInfo resource, int temporarlyId,
            Action<Element> callbackAction = null)
        {
            if (resource == null) throw new ArgumentNullException("resource");
            Element element = null;

            switch (resource.ElementType)
            {
                case GameElementType.Cards:
                    element = new Card();
                    break;
                case GameElementType.Tiles:
                    element = new Tile();
                    break;
                case GameElementType.Tokens:
                    element = new Token();
                    break;
                case GameElementType.RandomElement:
                    element = new RandomElement();
                    break;
                case GameElementType.VerticalTokens:
                    element = new VerticalToken();
                    break;
                case GameElementType.Dice:
                    element = new Dice();
                    break;
                case GameElementType.Boards:
                    element = new GameBoard();
                    break;
                case GameElementType.GamePieces:
                    // Library game pieces whose prefab name contains "Menchen" or "Meeple" become
                    // Meeple. Every other game piece becomes GamePiece, and a custom one is also
                    // logged.
                    if (resource.GamePiecesType == GamePiecesType.Library)
                    {
                        if (!String.IsNullOrEmpty(resource.Prefab.Name) && (resource.Prefab.Name.Contains("Menchen") || resource.Prefab.Name.Contains("Meeple")))
                            element = new Meeple();
                        else
                            element = new GamePiece();
                    }
                    else
                    {
                        element = new GamePiece();
                        Config.Instance.Log.WarnFormat("Model: Creating custom gamepiece. ElementType:'{0}'", resource.ElementType);
                    }
                    break;
                case GameElementType.Bags:
                    element = new Bag();
                    break;
                case GameElementType.Decks:
                    element = new Deck();
                    break;
                case GameElementType.GameTables:
                    element = new Table();
                    break;
                case GameElementType.Skyboxes:
                    element = new GameSkybox();
                    break;
                case GameElementType.Surfaces:
                    element = new Surface();
                    break;
                case GameElementType.HiddenAreas:
                    element = new HiddenArea();
                    break;
                case GameElementType.Musicboxes:
                    element = new Musicbox();
                    break;
                case GameElementType.Counters:
                    element = new Counter();
                    break;
                case GameElementType.PictureCounters:
                    element = new PictureCounter();
                    break;
                default:
                    Config.Instance.Log.WarnFormat("Model: unsupported element type. Creating element by resource skipped. ElementType:'{0}'", resource.ElementType);
                    break;
            }

            if (element != null) {
                element.SetManifest(resource);
                element.TemporarlyId = temporarlyId;
                
                // Applies a stored patch manifest to new elements, so elements created after
                // ParsePatchManifest get the same patch as those present when it ran.
                if (_patchedManifests != null)
                    element.PatchManifest(_patchedManifests.FirstOrDefault(a => a.ElementId == resource.ElementId));
                
                // The callback runs after the manifest, temporary id and patch are set, but before
                // the element joins the model, so it can set Id and State first.
                if (callbackAction != null) callbackAction(element);
            }

            return element;
        }

        /// <summary>
        /// A null element, or one already attached to a model, is returned unchanged with no event,
        /// which stops double adds. Table and GameSkybox shortcuts are updated here as well as the
        /// list.
        /// </summary>
        internal Element AddElementInternal(Element element, Player initiatedBy)
        {
            if (element == null || element.Model != null) return element;
            element.Model = this;

            if (element is Table) {
                Table = element as Table;
            } else if(element is GameSkybox) {
                GameSkybox = element as GameSkybox;
            }
            
            elements.Add(element);
            EventManager.Instance.Queue(new Events.ElementAddedEvent(element, initiatedBy));

            return element;
        }

        /// <summary>
        /// Returns null when the manifest type is unsupported, because AddElementInternal passes a
        /// null element straight through.
        /// </summary>
        internal Element AddByResource(ManifestInfo resource, int temporarlyId, Player initiatedBy,
            Action<Element> callbackAction = null)
        {
            return AddElementInternal(CreateByResource(resource, temporarlyId, callbackAction), initiatedBy);
        }

        /// <summary>
        /// Starts from the lowest temporary id of the present elements, capped at 0, and counts
        /// down until an id is found that no element uses and that is not reserved. Example:
        /// element ids {-1, -3, 5} and reserved {-4} give a start of -3. The candidate -4 is
        /// reserved, so -5 is taken, reserved and returned.
        /// </summary>
        private int GenerateTemporarlyElementId()
        {
            var minElementId = 0;
            if (elements.Count > 0)
                minElementId = Math.Min(elements.Min(e => e.TemporarlyId), minElementId);

            var minReservedElementId = 0;
            if (_temporarlyElementsId.Count > 0 && elements.Count > 0)
                minReservedElementId = Math.Min(elements.Min(e => e.TemporarlyId), minReservedElementId);

            var resultId = Math.Min(minElementId, minReservedElementId);
            if (resultId > 0) resultId = 0;

            int initialValue = resultId;
            resultId = initialValue - 1;
            while (elements.Any(a => a.TemporarlyId == resultId) || _temporarlyElementsId.Contains(resultId))
            {
                initialValue = resultId;
                resultId = initialValue - 1;
            }

            _temporarlyElementsId.Add(resultId);
            return resultId;
        }

        /// <summary>
        /// Each API player is joined by user id. Existing players only get their name and avatar
        /// refreshed. Null or empty input does nothing.
        /// </summary>
        internal void MergePlayers(Ralvitra.Client.Extensions.ApiExtension.TablePlayer[] players)
        {
            if (players == null || players.Length == 0) return;
            foreach (var player in players)
            {
                JoinPlayer(player.UserId, player.DisplayName, player.AvatarUri);
            }
        }

        /// <summary>
        /// The player is matched by network id first, then by user id. A user-id match has every
        /// entry with that id updated to online with the network details. With no match, a new
        /// online player is added. A player already known by network id keeps its status and master
        /// flag; only name and avatar are refreshed.
        /// </summary>
        public void JoinNetworkPlayer(int id, string displayName, int networkId, string avatarUri, UnityPlatformType platform, bool isMaster, long steamId = 0)
        {
            using (_lockPlayers.Write())
            {
                Player networkPlayer = players.FirstOrDefault(p => p.NetworkId == networkId);
                if (networkPlayer == null)
                {
                    // Try set network Id if player join list already
                    if (players.Any(p => p.Id == id))
                    {
                        foreach (var player in players.Where(a => a.Id == id))
                        {
                            player.NetworkId = networkId;
                            player.Status = PlayerStatus.Online;
                            player.IsMaster = isMaster;
                            player.SteamId = steamId;
                            player.Platform = platform;
                            networkPlayer = player;
                        }
                    }
                }

                // If not online, add to list
                if (networkPlayer == null)
                {
                    networkPlayer = new Player(this)
                    {
                        Id = id,
                        NetworkId = networkId,
                        Status = PlayerStatus.Online,
                        IsMaster = isMaster,
                        SteamId = steamId,
                        Platform = platform
                    };

                    players.Add(networkPlayer);
                    Config.Instance.Log.DebugFormat("Added network player '{0} (id:{1}, network:{2})'.", displayName, id, networkId);
                }

                RefreshPlayerProperties(id, displayName, avatarUri, null);
            }
        }

        /// <summary>
        /// Adds an offline-status player only when the id is new, then refreshes name and avatar
        /// and runs the callback. Everything runs under the write lock.
        /// </summary>
        internal void JoinPlayer(int id, string displayName, string avatarUri,
            Action<Player> callbackAction = null, long steamId = 0)
        {
            using (_lockPlayers.Write())
            {
                if (!players.Any(p => p.Id == id))
                {
                    players.Add(new Player(this) {Id = id, SteamId = steamId});
                    Config.Instance.Log.DebugFormat("Added player '{0} (id:{1})'.", displayName, id);
                }

                RefreshPlayerProperties(id, displayName, avatarUri, callbackAction);
            }
        }

        /// <summary>
        /// Called with the write lock held, so the callback runs inside the lock. The avatar is
        /// always overwritten, even with null, while an empty name keeps the previous one. Every
        /// player with the id gets a PlayerJoined event.
        /// </summary>
        private void RefreshPlayerProperties(int id, string displayName, string avatarUri, Action<Player> callbackAction)
        {
            foreach (var player in players.Where(a => a.Id == id))
            {
                player.AvatarUri = avatarUri;
                if (!string.IsNullOrEmpty(displayName))
                    player.DisplayName = displayName;

                if (callbackAction != null) callbackAction(player);

                EventManager.Instance.Queue(new Events.PlayerJoinedEvent(player));
            }
        }

        /// <summary>
        /// Marks the player offline and notifies its seat synchronously. The player leaves the list
        /// only when it is neither the current player nor seated, so seats keep their players. The
        /// master is then re-elected, and a master client releases what that player held.
        /// </summary>
        public void LeavePlayer(int networkPlayerId)
        {
            var player = players.FirstOrDefault(a => a.NetworkId == networkPlayerId);
            if (player != null)
            {
                player.Status = PlayerStatus.Offline;
                player.Platform = UnityPlatformType.Undefined;

                var seat = player.Seat;
                if(seat != null)
                    EventManager.Instance.Raise(new Events.SeatUpdatedEvent(seat));

                if (!ReferenceEquals(player, CurrentPlayer) && seat == null)
                {
                    using (_lockPlayers.Write())
                    {
                        players.Remove(player);
                    }
                }

                Config.Instance.Log.DebugFormat("Player '{0} ({1})' left the game.", player.DisplayName, player.UniqueId());

                EventManager.Instance.Queue(new Events.PlayerLeftEvent(player));

                InitializeMasterClient();

                if (CurrentPlayer.IsMaster)
                {
                    new Actions.ReleaseElementsByPlayerAction(this, player).Execute();
                }
            }
        }

        /// <summary>
        /// In Preview, Demo and Setup modes the current player is always master. Otherwise an
        /// existing online, seated master is kept. Failing that, the online seated player with the
        /// lowest NetworkId wins. Example: seated online players with network ids 4, 2 and 7 give
        /// minId 2, so only the client whose NetworkId is 2 sets IsMaster. With nobody seated,
        /// minId stays int.MaxValue.
        /// </summary>
        public void InitializeMasterClient()
        {
            if (Mode == ModelMode.Preview || Mode == ModelMode.Demo || Mode == ModelMode.Setup)
            {
                CurrentPlayer.IsMaster = true;
            }
            else
            {
                var players = Players;
                var master = players.FirstOrDefault(p => p.IsMaster && p.Status == PlayerStatus.Online && p.Seat != null);
                if (master != null)
                {
                    return;
                }

                var minId = int.MaxValue;
                foreach (var player in players)
                {
                    Config.Instance.Log.DebugFormat("<color=orange>player {0}, id {1}, player.Status {2}, player seat '{3}'.</color>", player.DisplayName, player.NetworkId, player.Status, player.Seat);
                    if (player.Seat != null && player.Status == PlayerStatus.Online && player.NetworkId < minId)
                        minId = player.NetworkId;
                }

                CurrentPlayer.IsMaster = minId == CurrentPlayer.NetworkId;

                Config.Instance.Log.DebugFormat("<color=orange>CurrentUser.IsMaster {0}. minId {1}, model.CurrentPlayer.NetworkId {2}</color>",
                    CurrentPlayer.IsMaster, minId, CurrentPlayer.NetworkId);
            }

            // A client that ends up master runs physics for the elements flagged for simulation
            // and sends a master-changed notification. Every path then syncs player properties, so
            // Connection must be set.
            if (CurrentPlayer.IsMaster)
            {
                this.SimulatePhysics(Elements.Where(e => e.SimulatePhysics).ToArray());

                Notifications.MasterChangedNotification.Instance.Notify(this, CurrentPlayer.Id);
            }

            Connection.SyncPlayerProperties();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Looks up the game server address for the content. It always ends in the private Reload,
        /// whether the lookup succeeds, fails or never starts.
        /// </summary>
        private class GetNearestServerAddressAction {
            private readonly Model _model;
            private long _contentId;
            private bool _anotherTable;

            public GetNearestServerAddressAction(Model model, long contentId, bool anotherTable = false) {
                _model = model;
                _contentId = contentId;
                _anotherTable = anotherTable;
            }

            /// <summary>
            /// Throws when the model has no mode, because the address lookup needs it. When
            /// GetServerUrl returns no request, the current PhotonAddress is kept and Reload runs
            /// at once.
            /// </summary>
            public void Execute() {
                if (_model.Mode == ModelMode.Undefined)
                    throw new ArgumentException("Missed 'Mode' in model argument. Maybe the database is corrupted. Unable to continue.");

                Config.Instance.Log.Debug("<color=yellow>GetNearestServerAddressAction GetServerUrl for "
                    + _contentId +
                    "</color> <color=magenta>" +
                    Config.Instance.PhotonAddress + "</color>");

                var api = Extensions.ApiExtension.GetServerUrl(_model.Mode, _contentId, Config.Instance.PhotonAddress);
                if (api != null) {
                    api.OnComplete += GetServerUrl_OnComplete;
                    api.OnError += GetServerUrl_OnError;

                    api.Execute();
                } else {
                    Reload();
                }
            }

            #region ApiResponses

            private class ApiResponse {
                public string gameServerUrl { get; set; }
            }

            #endregion

            /// <summary>
            /// PhotonAddress changes only when the response has a non-empty URL. Otherwise the
            /// previous address stays.
            /// </summary>
            private void GetServerUrl_OnComplete(object sender, EventArgs e) {
                var client = sender as IWebClient;
                var result = client.Result<ApiResponse>();
                if (!string.IsNullOrEmpty(result.gameServerUrl))
                    Config.Instance.PhotonAddress = result.gameServerUrl;


                Config.Instance.Log.DebugFormat("<color=yellow>GetNearestServerAddressAction  GetServerUrl_OnComplete </color>{0}",
                    result.gameServerUrl);

                Reload();
            }

            /// <summary>
            /// Announces the server choice. Only a lookup started from LoadSteamOsxTable, where
            /// anotherTable is true, goes on to load the content.
            /// </summary>
            private void Reload() {
                EventManager.Instance.Raise(new Events.SuggestedServerAquiredEvent(_model, _model.CurrentPlayer));

                if (_anotherTable)
                    _model.LoadAnotherTable(_model.Mode, _contentId);
            }

            /// <summary>
            /// A failed lookup goes on with the current address, as when there is no API call to make.
            /// </summary>
            private void GetServerUrl_OnError(object sender, EventArgs e) {
                Reload();
            }
        }

        /// <summary>
        /// Prepares the connection for a load and defers the content action until the connection
        /// reports Joined.
        /// </summary>
        private class LoadModelAction
        {
            private readonly Model _model;
            private readonly IAction _contentAction;

            public LoadModelAction(Model model, IAction contentAction)
            {
                _model = model;
                _contentAction = contentAction;
            }

            /// <summary>
            /// The processor is subscribed before the connection is created and stopped, so any
            /// state change raised during or after Stop reaches it. The flag records whether a
            /// connection already existed: only a reused connection is started again after
            /// ModelLoaded.
            /// </summary>
            public void Execute() {
                EventManager.Instance.Subscribe(new GameConnectionChangedProcessor(_contentAction, _model.Connection != null), Events.GameConnectionStateChanged);

                if (_model.Connection == null) _model.Connection = Config.Instance.ConnectionFactory.Create(_model);
                _model.StateProvider = Config.Instance.StateProviderFactory.Create(_model, Config.Instance);

                _model.Connection.Stop();
            }

            /// <summary>
            /// One-shot: unsubscribes on its first ModelLoaded event, then starts the model's
            /// connection if there is one.
            /// </summary>
            private class StartConnectionProcessor : EventProcessor<Model>
            {
                public override bool Process(Event<Model> e)
                {
                    EventManager.Instance.Unsubscribe(this);
                    if (e.Args.Connection != null) e.Args.Connection.Start();

                    return true;
                }
            }

            /// <summary>
            /// Ignores every state except Joined. On Joined it unsubscribes, optionally arms
            /// StartConnectionProcessor, and runs the content action once.
            /// </summary>
            private class GameConnectionChangedProcessor : EventProcessor<GameConnection>
            {
                private readonly IAction _action;
                private readonly bool _startConnectionOnLoaded;

                public GameConnectionChangedProcessor(IAction action, bool startConnectionOnLoaded)
                {
                    _action = action;
                    _startConnectionOnLoaded = startConnectionOnLoaded;
                }

                public override bool Process(Event<GameConnection> e)
                {
                    if (e.Args.State == ConnectionState.Joined)
                    {
                        EventManager.Instance.Unsubscribe(this);

                        if (_startConnectionOnLoaded) EventManager.Instance.Subscribe(new StartConnectionProcessor(), Events.ModelLoaded);

                        Config.Instance.Log.DebugFormat("GameConnectionChangedProcessor->Process: executing model action: '{0}'", _action);
                        if (_action != null) _action.Execute();
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Loads a setup from the API and builds seats, elements, info and setup data from the
        /// response.
        /// </summary>
        private class LoadSetupAction : Actions.IAction
        {
            private readonly long _setupId;
            private readonly Model _model;

            public LoadSetupAction(Model model, long setupId)
            {
                _model = model;
                _setupId = setupId;
            }

            public Actions.ActionType Type
            {
                get { return Actions.ActionType.LoadSetup; }
            }

            public void Execute()
            {
                var api = Extensions.ApiExtension.SetupById(_setupId);
                api.OnComplete += Setup_OnComplete;
                api.OnError += Setup_OnError;
                api.Execute();
            }

            #region ApiResponses

            /// <summary>
            /// Shape of the setup response JSON. Only the fields read in Setup_OnComplete affect
            /// the model.
            /// </summary>
            private class ApiResponse
            {
                public ManifestInfo[] Manifest { get; set; }
                public GameTableSeat[] Seats { get; set; }
                public ElementSetupState[] Elements { get; set; }
                public int SetupId { get; set; }
                public int SetupPublicId { get; set; }
                public string SetupName { get; set; }
                public string GameName { get; set; }

                public int? GameGroupId { get; set; }

                public string TitleImageUrl { get; set; }
                public int PlayersMin { get; set; }
                public int PlayersMax { get; set; }
                public string BundleUrl { get; set; }
                public int BundleSize { get; set; }
                public Ralvitra.Client.Extensions.ApiExtension.SetupSettings SetupSettings { get; set;}

                #region hack

                // issue 602
                // We need store camera position with model, because of account user
                // need moving camera on level where model showing. And when user
                // close app, quit from level, level leave, camera position is resetting.
                // Then user logining and level loading, camera get's default position.
                // That's bad logick for users UX_flow and it's hurts eyes/feelings.
                // Setup is best place to store camera.
                // Also we need to store default camera position for implementing reset camera
                // button function. It's base camera for models. At least people usually don't
                // play models ¯\_(ツ)_/¯ 
                // That's partial solution and we need to think well on implementation of camera position
                // storageQuil at first.

                public string ZeroCamera { get; set; }

                #endregion

                public ElementBehaviourInfo[] ElementsBehaviour { get; set; }
            }

            #endregion

            /// <summary>
            /// Builds the whole setup from one response: seats, the deck template, behaviours,
            /// elements, then seat elements, info and setup. ModelLoaded is queued at the end.
            /// </summary>
            private void Setup_OnComplete(object sender, EventArgs e)
            {
                var client = sender as IWebClient;

                Config.Instance.Log.DebugFormat("Loading model by setup: '{0}'", _setupId);

                var response = client.Result<ApiResponse>();
                // A response whose SetupId differs from the current ContentId is ignored, so an
                // answer for earlier content does not fill the model.
                if (response != null && response.SetupId == _model.ContentId)
                {
                    _model.SetupElementsInfo = response.Manifest;
                    if (response.Seats != null && response.Seats.Length > 0)
                    {
                        // Seats are added in ascending position order.
                        Array.Sort(response.Seats, (seat1, seat2) => seat1.Position.CompareTo(seat2.Position));
                        foreach (var seat in response.Seats)
                            _model.AddSeat(seat.Position, seat.Color, seat.DefaultCamera.FromJson(), seat.Cameras,
                                seat.TurnTimeTotal);
                    }

                    if (response.Manifest != null)
                        _model.DeckManifest = response.Manifest.FirstOrDefault(a => a.ElementType == GameElementType.Decks);

                    // Maps each public element id to its behaviour. Entries with no behaviour are
                    // skipped, and a later entry for the same id overwrites an earlier one.
                    var elementsBehaviour = new Dictionary<long, BehaviourInfo>();

                    if (response.ElementsBehaviour != null && response.ElementsBehaviour.Length > 0)
                    {
                        foreach (var eb in response.ElementsBehaviour)
                        {
                            if (eb != null && eb.Behaviour != null)
                                elementsBehaviour[eb.PublicElementId] = eb.Behaviour;
                        }
                    }

                    if (response.Elements != null && response.Elements.Length > 0 && response.Manifest != null &&
                        response.Manifest.Length > 0)
                    {
                        foreach (var element in response.Elements)
                        {
                            var manifest = response.Manifest
                                .FirstOrDefault(m => m.ElementId == element.ElementId);
                            if (manifest != null)
                            {
                                var frontMagneticPoints = Utils.GetMagneticPoints(manifest);
                                // Setup elements use their GameSetupElementId as both temporary
                                // and persistent id, so they do not draw from the negative
                                // temporary range.
                                _model.AddByResource(manifest, element.GameSetupElementId, _model.CurrentPlayer, modelElement =>
                                {
                                    modelElement.Id = element.GameSetupElementId;
                                    modelElement.StateFromString(element.Properties);
                                    modelElement.MagneticPoints = frontMagneticPoints;

                                    BehaviourInfo currentElementBehaviour;
                                    if (elementsBehaviour.TryGetValue(modelElement.Manifest.PublicElementId, out currentElementBehaviour) && currentElementBehaviour != null)
                                    {
                                        modelElement.Behaviour = currentElementBehaviour;
                                    }
                                    
                                    // A random element allows magnetism when any element of its
                                    // group does. Example: group ids {10, 11, 11} become {10, 11};
                                    // if only element 11's behaviour allows magnetism, so does the
                                    // random element.
                                    if (manifest.ElementType == GameElementType.RandomElement && manifest.RandomElementInfo != null && manifest.RandomElementInfo.ElementIds != null && manifest.RandomElementInfo.ElementIds.Length > 0)
                                    {
                                        var randomizedElementIds = manifest.RandomElementInfo.ElementIds.Distinct().ToArray();
                                        var randomizedPublicElementIds = response.Manifest.Where(m => randomizedElementIds.Contains((int)m.ElementId)).Select(m => m.PublicElementId).ToArray();

                                        modelElement.Behaviour.AllowMagnetism =
                                            elementsBehaviour.Any(b => randomizedPublicElementIds.Contains(b.Key) && b.Value.AllowMagnetism);
                                    }
                                });
                                Config.Instance.Log.DebugFormat("Loading setup: Element added. Id: '{0}', Properties: '{1}'",
                                    element.ElementId, element.Properties);
                            }
                            else
                            {
                                Config.Instance.Log.WarnFormat(
                                    "Loading setup: unable to find manifest by Id. Id: '{0}'",
                                    element.ElementId);
                            }
                        }

                        // Seat elements are added only after all elements exist, so the ids they
                        // list can be found.
                        if (response.Seats != null && response.Seats.Length > 0)
                        {
                            foreach (var seat in _model.Seats)
                            {
                                var seatState = response.Seats.FirstOrDefault(s => s.Position == seat.PositionNo);
                                if (seatState != null) seat.AddElementsInternal(seatState.Elements);
                            }
                        }
                    }

                    // Description2 reads like "4 players" or "1 player" when min equals max, and
                    // like "2-4 players" otherwise.
                    _model.Info = new ModelInfo
                    {
                        Title = response.GameName,
                        Description = response.SetupName,
                        Description2 = response.PlayersMin == response.PlayersMax
                            ? string.Format("{0} {1}", response.PlayersMin, response.PlayersMin > 1 ? "players" : "player")
                            : string.Format("{0}-{1} players", response.PlayersMin, response.PlayersMax),
                        TitleImageUrl = response.TitleImageUrl
                    };

                    _model.Setup = new SetupInfo{
                        Id = response.SetupId,
                        PublicId = response.SetupPublicId,
                        Title = response.SetupName,
                        ZeroCamera = response.ZeroCamera,
                        GameGroupId = response.GameGroupId,
                        PlayersMin = Math.Min(response.PlayersMin, response.PlayersMax),
                        PlayersMax = Math.Max(response.PlayersMin, response.PlayersMax),
                        BundleUrl = response.BundleUrl,
                        BundleSize = response.BundleSize,
                        AllowDecks = response.SetupSettings != null ? response.SetupSettings.AllowDecks : true,
                        AllowHand = response.SetupSettings != null ? response.SetupSettings.AllowHand : true,
                    };
                }

                Config.Instance.Log.DebugFormat("Model loaded by setup: '{0}'", _setupId);
                // Queued even when the response was null or ignored, so listeners always learn the
                // load has finished.
                EventManager.Instance.Queue(new Events.ModelLoadedEvent(_model, _model.CurrentPlayer));

            }

            /// <summary>
            /// Only logs. No ModelLoaded event is queued, so listeners waiting on it keep waiting.
            /// </summary>
            private void Setup_OnError(object sender, EventArgs e)
            {
                var client = sender as IWebClient;

                Config.Instance.Log.Error(string.Format("Failed to load model by setup. SetupId: '{0}'", _setupId), client.Error);
            }
        }

        /// <summary>
        /// Loads one element by id and places it. In Setup mode with a setup loaded, a negative
        /// temporary id first gets a persistent id from the API.
        /// </summary>
        private class LoadElementAction : Actions.IAction
        {
            private readonly Vector3 _position;
            private readonly Vector3 _rotation;
            private readonly Model _model;
            private readonly long _elementId;
            private readonly bool _sendNotification;
            private readonly bool _sendModelLoaded;
            private readonly int _temporarlyModelId;

            /// <summary>
            /// The id the element receives. In Setup mode it is the temporary id when that is not
            /// negative, or the id returned by the API. In other modes it stays null, so
            /// CreateByResource leaves the element's Id unchanged.
            /// </summary>
            private int? _modelPersistentId;

            public LoadElementAction(Model model, long elementId, int temporarlyModelId, Vector3 position, Vector3 rotation, bool sendNotification, bool sendModelLoaded)
            {
                _model = model;
                _elementId = elementId;
                _position = position;
                _rotation = rotation;
                _sendNotification = sendNotification;
                _sendModelLoaded = sendModelLoaded;
                _temporarlyModelId = temporarlyModelId;
            }

            public Actions.ActionType Type
            {
                get { return Actions.ActionType.LoadElement; }
            }

            /// <summary>
            /// A negative temporary id in Setup mode ends here, and CreateSetupElement_OnComplete
            /// continues with LoadElement. A non-negative id in Setup mode is used directly as the
            /// persistent id.
            /// </summary>
            public void Execute() {
                if(_model.Mode == ModelMode.Setup && _model.Setup != null) {
                    if (_temporarlyModelId < 0) {
                        CreateSetupElementId(_model.Setup.PublicId);
                        return;
                    }

                    _modelPersistentId = _temporarlyModelId;
                }

                LoadElement();
            }

            private void CreateSetupElementId(long setupPublicId)
            {
                var api = Extensions.ApiExtension.CreateSetupElement(setupPublicId);
                api.OnComplete += CreateSetupElement_OnComplete;
                api.OnError += CreateSetupElement_OnError;

                api.Execute();
            }

            private void LoadElement()
            {
                var api = Extensions.ApiExtension.ElementById(_elementId);
                api.OnComplete += ElementById_OnComplete;
                api.OnError += ElementById_OnError;

                api.Execute();
            }

            /// <summary>
            /// Walks the response manifests, skipping decks and manifests of other elements, and
            /// applies the rules for random elements, hidden areas, skyboxes, surfaces and tables
            /// before adding. addedElement keeps the last element added in this call.
            /// </summary>
            private void ElementById_OnComplete(object sender, EventArgs e)
            {
                var client = sender as IWebClient;

                Config.Instance.Log.DebugFormat("Loading element: '{0}'", _elementId);

                var response = client.Result<ApiResponse>();
                Element addedElement = null;

                if (response != null && response.Manifest != null && response.Manifest.Length > 0) {
                    foreach (var resource in response.Manifest) {
                        // Skip decks
                        if (resource.ElementType == GameElementType.Decks)
                            continue;
                        if (resource.ElementId != _elementId)
                            continue;

                        // A manifest with Unknown representation is reported as an element that is
                        // still publishing, and nothing is added for it.
                        if (resource.Representation == RepresentationType.Unknown) {
                            Config.Instance.Log.Error(
                                string.Format(
                                    "Failed to create new setup element: element manifest is empty. ElementId: '{0}'",
                                    _elementId), client.Error);
                            EventManager.Instance.Queue(new Events.CreateSetupElementErrorEvent(_temporarlyModelId,
                                _model.CurrentPlayer));
                            EventManager.Instance.Queue(
                                new Events.SystemNotificationEvent(SystemNotificationCode.ErrorAddingAsElementIsPublishing));
                        }
                        else
                        {
                            // Random elements are refused outside Setup mode. They are also
                            // refused when as many of the group are placed as it has element ids.
                            // Example: a group with 3 ids and 3 placed instances rejects a fourth.
                            if (resource.ElementType == GameElementType.RandomElement)
                            {
                                if (_model.Mode != ModelMode.Setup)
                                {
                                    Config.Instance.Log.ErrorFormat("Loading element: '{0}': Random elements are allowed only in setup mode.", _elementId);
                                    continue;
                                }

                                if (resource.RandomElementInfo == null) continue;
                                var elementsLength = _model.Elements
                                        .Where(el => el.Manifest.PublicElementId == resource.PublicElementId)
                                        .ToArray().Length;
                                if (elementsLength >= resource.RandomElementInfo.ElementIds.Length)
                                {
                                    EventManager.Instance.Queue(new Events.SystemNotificationEvent(SystemNotificationCode.ExceededRandomElementsNumber));
                                    EventManager.Instance.Queue(new Events.ExceededRandomElementsNumberEvent(_temporarlyModelId, _model.CurrentPlayer));
                                    Config.Instance.Log.ErrorFormat("Loading element: '{0}': Number of random elements exeeded maximum group elements number.", _elementId);
                                    continue;
                                }
                            }
                            Seat seat = null;
                            // Outside Preview, a hidden area needs a seat whose colour no existing
                            // hidden area uses. The first such seat is picked, and without one the
                            // add fails with CreateSetupElementError.
                            if (resource.ElementType == GameElementType.HiddenAreas && _model.Mode != ModelMode.Preview)
                            {
                                var otherAreas = _model.Elements
                                    .Where(el => el.GetElementType() == GameElementType.HiddenAreas && el != addedElement)
                                    .Select(el => el as HiddenArea)
                                    .ToList();
                                // find seat for area
                                seat = _model.Seats.FirstOrDefault(s => otherAreas.All(a => a.HiddenAreaState.SeatColor != s.Color));

                                if (seat == null)
                                {
                                    EventManager.Instance.Queue(new Events.CreateSetupElementErrorEvent(_temporarlyModelId,
                                    _model.CurrentPlayer));
                                    continue;
                                }
                            }

                            // A skybox is refused while a surface exists; otherwise it replaces
                            // the old skybox. A surface replaces any surface, skybox and table,
                            // and a table replaces any table and surface. So a surface never
                            // shares the table with a skybox or a table.
                            if (resource.ElementType == GameElementType.Skyboxes)
                            {
                                if (_model.Elements.Any(el => el.Manifest.ElementType == GameElementType.Surfaces))
                                {
                                    EventManager.Instance.Queue(new Events.CreateSetupElementErrorEvent(_temporarlyModelId,
                                    _model.CurrentPlayer));
                                    continue;
                                }
                                RemoveSkybox();
                            }
                            if (resource.ElementType == GameElementType.Surfaces)
                            {
                                RemoveSurface();
                                RemoveSkybox();
                                RemoveTable();
                            }
                            if (resource.ElementType == GameElementType.GameTables)
                            {
                                RemoveTable();
                                RemoveSurface();
                            }
                            var fullManifest =
                                response.Manifest.FirstOrDefault(m => m.ElementId == resource.ElementId);
                            var frontMagneticPoints = Utils.GetMagneticPoints(fullManifest);
                            // Position and rotation are rounded with OptimizeAccuracy, and null
                            // values leave the default state. The persistent id, when there is
                            // one, is set before the element joins the model.
                            addedElement = _model.AddByResource(resource, _temporarlyModelId, _model.CurrentPlayer, element => {
                                if (_modelPersistentId.HasValue) element.Id = _modelPersistentId.Value;
                                if (_position != null) element.State.Position = _position.OptimizeAccuracy();
                                if (_rotation != null) element.State.Rotation = _rotation.OptimizeAccuracy();
                                if (frontMagneticPoints != null) element.MagneticPoints = frontMagneticPoints;
                            });

                            if (addedElement == null) continue;

                            // A new hidden area is bound to the seat chosen above, by position
                            // number.
                            if (addedElement.GetElementType() == GameElementType.HiddenAreas && seat != null)
                            {
                                var hiddenArea = addedElement as HiddenArea;
                                if (hiddenArea != null)
                                {
                                    // Assign hidden area to seat.
                                    hiddenArea.AssignSeat(seat.PositionNo);
                                }
                            }

                            if (_sendNotification) Ralvitra.Client.Notifications.AddElementNotification.Instance.Notify(addedElement);

                            Config.Instance.Log.DebugFormat("Element '{0}' details: type '{1}', representation '{2}'", 
                                addedElement.Id, addedElement.Manifest.ElementType, addedElement.Manifest.Representation);
                        }
                    }
                }

                Config.Instance.Log.DebugFormat("Element loaded: '{0}'", _elementId);

                // A preview builds its own info from the element manifest. Example: a Cards
                // element with a bounding box of 6.3 by 8.8 gives the description "Cards, 6.3x8.8
                // cm". A missing preview or bounding box gives an empty string.
                if (_model.Mode == ModelMode.Preview && addedElement != null)
                {
                    _model.Info = new ModelInfo
                    {
                        Title = addedElement.Manifest.ElementName,
                        TitleImageUrl = addedElement.Manifest.Preview == null ? "" : addedElement.Manifest.Preview.Resource.Uri,
                        Description = addedElement.Manifest.BoundingBox == null ? "" : string.Format("{0}, {1:0.0}x{2:0.0} cm",
                            addedElement.Manifest.ElementType,
                            addedElement.Manifest.BoundingBox.X,
                            addedElement.Manifest.BoundingBox.Y)
                    };
                }

                if (_sendModelLoaded) EventManager.Instance.Queue(new Events.ModelLoadedEvent(_model, _model.CurrentPlayer));
            }

            /// <summary>
            /// The removers delete only the first element of their type. RemoveTable and
            /// RemoveSkybox also clear the model's shortcut.
            /// </summary>
            private void RemoveTable()
            {
                var oldTable =
                    _model.Elements.FirstOrDefault(el => el.Manifest.ElementType == GameElementType.GameTables);
                if (oldTable != null)
                {
                    oldTable.Remove();
                    _model.Table = null;
                }
            }

            private void RemoveSkybox()
            {
                var oldSkybox =
                    _model.Elements.FirstOrDefault(el => el.Manifest.ElementType == GameElementType.Skyboxes);
                if (oldSkybox != null)
                {
                    oldSkybox.Remove();
                    _model.GameSkybox = null; 
                }
            }

            private void RemoveSurface()
            {
                var oldSurface =
                    _model.Elements.FirstOrDefault(el => el.Manifest.ElementType == GameElementType.Surfaces);
                if (oldSurface != null)
                {
                    oldSurface.Remove();
                }
            }
    
            /// <summary>
            /// Reports the failure with the temporary id, so the caller that holds that id can drop
            /// it.
            /// </summary>
            private void ElementById_OnError(object sender, EventArgs e)
            {
                var client = sender as IWebClient;

                Config.Instance.Log.Error(string.Format("Failed to load element. ElementId: '{0}'", _elementId), client.Error);
                EventManager.Instance.Queue(new Events.LoadElementErrorEvent(_temporarlyModelId, _model.CurrentPlayer));
            }

            /// <summary>
            /// A null response ends the action without loading or any error event. Otherwise the
            /// new id becomes the persistent id and the element load starts.
            /// </summary>
            private void CreateSetupElement_OnComplete(object sender, EventArgs e)
            {
                var client = sender as IWebClient;
                var response = client.Result<ApiResponseCreateId>();
                if (response != null)
                {
                    _modelPersistentId = response.Id;
                    Config.Instance.Log.DebugFormat("Created new setup element. Id: '{0}', ElementId: '{1}'", _modelPersistentId, _elementId);

                    LoadElement();
                }
            }

            /// <summary>
            /// Reports with the temporary id. No element load is attempted.
            /// </summary>
            private void CreateSetupElement_OnError(object sender, EventArgs e)
            {
                var client = sender as IWebClient;

                Config.Instance.Log.Error(string.Format("Failed to create new setup element. ElementId: '{0}'", _elementId), client.Error);
                EventManager.Instance.Queue(new Events.CreateSetupElementErrorEvent(_temporarlyModelId, _model.CurrentPlayer));
            }

            #region ApiResponses

            private class ApiResponse
            {
                public ManifestInfo[] Manifest { get; set; }
            }

            private class ApiResponseCreateId
            {
                public int Id { get; set; }
            }

            #endregion
        }

        /// <summary>
        /// Gets a persistent deck id and notifies about the deck with its temporary id, persistent
        /// id, elements and placement. In Game modes it also writes the deck state to the party
        /// through the API. It adds no deck element itself.
        /// </summary>
        private class CreateDeckAction {
            private readonly Vector3 _position;
            private readonly Vector3 _rotation;
            private readonly int[] _elements;
            private readonly Model _model;
            private readonly byte _bottomFace;
            private readonly int _modelId;

            private int? _modelPersistentId;
            private Player _createdBy;

            public CreateDeckAction(
                Model model,
                int[] elements,
                int modelId,
                Vector3 position,
                Vector3 rotation,
                byte bottomFace,
                Player createdBy
                ) {
                // Empty element lists are rejected. Distinct removes repeated ids while keeping
                // first-seen order, so [5, 6, 5] becomes [5, 6].
                if (elements == null || elements.Length == 0)
                    throw new ArgumentException("Empty elements not allowed for deck.");

                _model = model;
                _modelId = modelId;
                _createdBy = createdBy;

                _elements = elements;
                if (_elements != null)
                    _elements = _elements.Distinct().ToArray();
                _position = position;
                _rotation = rotation;
                _bottomFace = bottomFace;
            }

            public void Execute() {
                if (_elements == null || _elements.Length == 0) return;

                // Only a negative, temporary model id leads to an id request. Any other id makes
                // Execute do nothing.
                if (_modelId < 0) CreateDeckId();
            }

            /// <summary>
            /// Sends nothing until a persistent id is known.
            /// </summary>
            private void SendNotification()
            {
                if (_modelPersistentId != null)
                    Ralvitra.Client.Notifications.CreateDeckNotification.Instance.Notify(
                        _model, _modelId, _modelPersistentId.Value, _elements, _position, _rotation, _bottomFace, _createdBy);
            }

            /// <summary>
            /// Without a content id, nothing happens. Setup asks for a setup element id, and Game
            /// and DemoGame ask for a game party element id. Demo picks the highest element Id plus
            /// one, for example ids 4, 9, 2 give 10 and an empty table gives 1, and notifies at
            /// once. Preview gets no id.
            /// </summary>
            private void CreateDeckId()
            {
                // Only local game
                if (_model.ContentId == null) return;

                Config.Instance.Log.Info("Requesting element id with API");

                IWebClient api = null;
                switch (_model.Mode)
                {
                    case ModelMode.Setup:
                        api = Extensions.ApiExtension.CreateSetupElement(_model.Setup.PublicId);
                        break;
                    case ModelMode.Game:
                    case ModelMode.DemoGame:
                        api = Extensions.ApiExtension.CreateGamePartyElement((long)_model.ContentId);
                        break;
                    case ModelMode.Demo:
                        _modelPersistentId = _model.Elements.Count > 0 ? _model.Elements.Max(e => e.Id) + 1 : 1;
                        // Send notification straight away
                        SendNotification();
                        break;
                }
                if (api != null)
                {
                    api.OnComplete += CreateElement_OnComplete;
                    api.OnError += CreateElement_OnError;

                    api.Execute();
                }
            }

            /// <summary>
            /// After storing the id and notifying, Game modes send the deck state to the party.
            /// Five deck properties are sent, plus a DeckId and a BottomFace entry for each
            /// element, so 3 elements give 5 + 3 + 3 = 11 records.
            /// </summary>
            private void CreateElement_OnComplete(object sender, EventArgs e)
            {
                var client = sender as IWebClient;
                var response = client.Result<ApiResponse>();
                if (response != null)
                {
                    _modelPersistentId = response.Id;
                    Config.Instance.Log.InfoFormat("Created new deck. Id: '{0}'", _modelPersistentId);
                    SendNotification();
                }

                if ((_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame) && _model.DeckManifest != null && _modelPersistentId != null) {
                    var first = _model.ElementById(_elements[0]);
                    if (first == null)
                    {
                        Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", _elements[0]);
                        return;
                    }

                    var converter = Config.Instance.JsonConverter;
                    var deckId = _modelPersistentId.Value;
                    // Setup Deck state
                    var updateStates = new List<ElementPartyState> {
                        new ElementPartyState {
                            GameSetupElementId = deckId,
                            Property = ElementProperty.ElementId,
                            Value = converter.From(_model.DeckManifest.ElementId)
                        },
                        new ElementPartyState {
                            GameSetupElementId = deckId,
                            Property = ElementProperty.Position,
                            Value = converter.From(_position)
                        },
                        new ElementPartyState {
                            GameSetupElementId = deckId,
                            Property = ElementProperty.Rotation,
                            Value = converter.From(_rotation)
                        },
                        new ElementPartyState {
                            GameSetupElementId = deckId,
                            Property = ElementProperty.BottomFace,
                            Value = converter.From(_bottomFace)
                        },
                        new ElementPartyState {
                            GameSetupElementId = deckId,
                            Property = ElementProperty.Elements,
                            Value = converter.From(_elements)
                        }
                    };
                    updateStates.AddRange(_elements.Select(a => new ElementPartyState {
                        GameSetupElementId = a,
                        Property = ElementProperty.DeckId,
                        Value = converter.From(deckId)
                    }));
                    updateStates.AddRange(_elements.Select(a => new ElementPartyState
                    {
                        GameSetupElementId = a,
                        Property = ElementProperty.BottomFace,
                        Value = converter.From(_bottomFace)
                    }));

                    Extensions.ApiExtension.UpdateGamePartyElements((long)_model.ContentId, updateStates.ToArray()).Execute();
                }
            }

            private void CreateElement_OnError(object sender, EventArgs e) {
                var client = sender as IWebClient;

                Config.Instance.Log.Error("Failed to create new deck Id.", client.Error);
            }

            private class ApiResponse {
                public int Id { get; set; }
            }
        }

        /// <summary>
        /// Like CreateDeckAction, but also adds the deck element and links its members. A
        /// non-negative model id is used directly as the persistent id.
        /// </summary>
        private class LoadDeckAction {
            private readonly Vector3 _position;
            private readonly Vector3 _rotation;
            private readonly int[] _elements;
            private readonly Model _model;
            private readonly bool _sendNotification;
            private readonly byte _bottomFace;
            private readonly int _modelId;

            private int? _modelPersistentId;
            private Deck _deck;
            private Player _initiatedBy;

            public LoadDeckAction(
                Model model,
                int[] elements,
                int modelId,
                Vector3 position,
                Vector3 rotation,
                byte bottomFace,
                bool sendNotification,
                Player initiatedBy
                ) {
                if (elements == null || elements.Length == 0)
                    throw new ArgumentException("Empty elements not allowed for deck.");

                _model = model;
                _modelId = modelId;
                _initiatedBy = initiatedBy;

                _elements = elements;
                if (_elements != null)
                    _elements = _elements.Distinct().ToArray();
                _position = position;
                _rotation = rotation;
                _bottomFace = bottomFace;
                _sendNotification = sendNotification;

                _deck = null;
            }

            /// <summary>
            /// A negative id waits for a persistent id, from the API or computed locally. Any other
            /// id builds the deck at once.
            /// </summary>
            public void Execute() {
                if (_elements == null || _elements.Length == 0) return;
                if (_modelId < 0) {
                    CreateDeckId();
                } else {
                    _modelPersistentId = _modelId;
                    LoadDeck();
                }
            }

            /// <summary>
            /// Returns early when the first listed element is missing. The deck copies DeckManifest
            /// and takes the first element's representation, and its placement is rounded with
            /// OptimizeAccuracy. Members marked IsTemporarly are skipped, and the rest get the deck
            /// id and the deck's bottom face.
            /// </summary>
            private void LoadDeck() {
                var first = _model.ElementById(_elements[0]);
                if (first == null) {
                    Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", _elements[0]);
                    return;
                }

                var deckManifest = new ManifestInfo {
                    ElementId = _model.DeckManifest.ElementId,
                    ElementName = _model.DeckManifest.ElementName,
                    ElementType = _model.DeckManifest.ElementType,
                    Sounds = _model.DeckManifest.Sounds,
                    Atlases = _model.DeckManifest.Atlases,
                    BoundingBox = _model.DeckManifest.BoundingBox,
                    Preview = _model.DeckManifest.Preview,
                    Representation = first.Manifest.Representation
                };

                _deck = _model.AddByResource(deckManifest, _modelId, _initiatedBy, deckElement => {
                    if (_modelPersistentId != null) deckElement.Id = _modelPersistentId.Value;
                    if (_position != null) deckElement.State.Position = _position.OptimizeAccuracy();
                    if (_rotation != null) deckElement.State.Rotation = _rotation.OptimizeAccuracy();
                    deckElement.State.BottomFace = _bottomFace;
                }) as Deck;
                if (_deck != null) {
                    var elements = new List<int>(_elements.Length);
                    for (int i = 0; i < _elements.Length; i++) {
                        var element = _model.ElementById(_elements[i]);

                        // Ignore already nested elements
                        if (element.IsTemporarly) continue;

                        element.State.DeckId = _deck.Id;
                        
                        // Restore elements orientation
                        element.State.BottomFace = _bottomFace;
                            
                        elements.Add(element.Id);
                    }
                    _deck.DeckState.Elements = elements.ToArray();
                }

                // The notification is sent whenever it was requested, even when the deck could not
                // be created.
                if (_sendNotification) Ralvitra.Client.Notifications.AddElementNotification.Instance.Notify(_deck);
            }

            /// <summary>
            /// Same id rules as CreateDeckAction.CreateDeckId. In Demo mode the computed id leads
            /// straight to LoadDeck.
            /// </summary>
            private void CreateDeckId() {
                // Only local game
                if (_model.ContentId == null) return;

                IWebClient api = null;
                switch (_model.Mode) {
                    case ModelMode.Setup:
                        api = Extensions.ApiExtension.CreateSetupElement(_model.Setup.PublicId);
                        break;
                    case ModelMode.Game:
                    case ModelMode.DemoGame:
                        api = Extensions.ApiExtension.CreateGamePartyElement((long)_model.ContentId);
                        break;
                    case ModelMode.Demo:
                        _modelPersistentId = _model.Elements.Count > 0 ? _model.Elements.Max(e => e.Id) + 1 : 1;
                        LoadDeck();
                        break;
                }
                if (api != null) {
                    api.OnComplete += CreateElement_OnComplete;
                    api.OnError += CreateElement_OnError;

                    api.Execute();
                }
            }

            /// <summary>
            /// Builds the deck with the new id, then writes its state to the party in Game modes.
            /// The Elements property comes from the deck's adopted ids, while the per-element
            /// records cover every requested id.
            /// </summary>
            private void CreateElement_OnComplete(object sender, EventArgs e) {
                var client = sender as IWebClient;
                var response = client.Result<ApiResponse>();
                if (response != null) {
                    _modelPersistentId = response.Id;
                    Config.Instance.Log.DebugFormat("Created new deck. Id: '{0}'", _modelPersistentId);
                    LoadDeck();
                }

                if (_deck != null && (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame) && _model.DeckManifest != null) {
                    var converter = Config.Instance.JsonConverter;
                    var updateStates = new List<ElementPartyState> {
                        new ElementPartyState {
                            GameSetupElementId = _deck.Id,
                            Property = ElementProperty.ElementId,
                            Value = converter.From(_model.DeckManifest.ElementId)
                        },
                        new ElementPartyState {
                            GameSetupElementId = _deck.Id,
                            Property = ElementProperty.Position,
                            Value = converter.From(_deck.State.Position)
                        },
                        new ElementPartyState {
                            GameSetupElementId = _deck.Id,
                            Property = ElementProperty.Rotation,
                            Value = converter.From(_deck.State.Rotation)
                        },
                        new ElementPartyState
                        {
                            GameSetupElementId = _deck.Id,
                            Property = ElementProperty.BottomFace,
                            Value = converter.From(_deck.State.BottomFace)
                        },
                        new ElementPartyState
                        {
                            GameSetupElementId = _deck.Id,
                            Property = ElementProperty.Elements,
                            Value = converter.From(_deck.DeckState.Elements)
                        }
                    };
                    updateStates.AddRange(_elements.Select(a => new ElementPartyState {
                        GameSetupElementId = a,
                        Property = ElementProperty.DeckId,
                        Value = converter.From(_deck.Id)
                    }));
                    updateStates.AddRange(_elements.Select(a => new ElementPartyState {
                        GameSetupElementId = a,
                        Property = ElementProperty.BottomFace,
                        Value = converter.From(_deck.State.BottomFace)
                    }));

                    Extensions.ApiExtension.UpdateGamePartyElements(
                        (long)_model.ContentId, updateStates.ToArray()).Execute();
                }
            }

            private void CreateElement_OnError(object sender, EventArgs e) {
                var client = sender as IWebClient;

                Config.Instance.Log.Error("Failed to create new deck Id.", client.Error);
            }

            private class ApiResponse {
                public int Id { get; set; }
            }
        }

        /// <summary>
        /// Builds a deck locally on the master under a temporary id, with no persistent id yet,
        /// then notifies. Placement is rounded once, in the constructor.
        /// </summary>
        private class MasterCreateDeckAction {
            private readonly Vector3 _position;
            private readonly Vector3 _rotation;
            private readonly int[] _elements;
            private readonly Model _model;
            private readonly byte _bottomFace;
            private readonly int _modelId;
            
            private Deck _deck;

            public MasterCreateDeckAction(
                Model model,
                int[] elements,
                int modelId,
                Vector3 position,
                Vector3 rotation,
                byte bottomFace
                ) {
                if (elements == null || elements.Length == 0)
                    throw new ArgumentException("Empty elements not allowed for deck.");

                _model = model;
                _modelId = modelId;

                _elements = elements;
                if (_elements != null)
                    _elements = _elements.Distinct().ToArray();
                _position = position.OptimizeAccuracy();
                _rotation = rotation.OptimizeAccuracy();
                _bottomFace = bottomFace;

                _deck = null;
            }

            /// <summary>
            /// CreateLocalDeck returns null when the first element is not found; then nothing is
            /// announced.
            /// </summary>
            public void Execute() {
                if (_elements == null || _elements.Length == 0) return;

                Config.Instance.Log.Debug("Create local deck with id: " + _modelId);
                _deck = _model.CreateLocalDeck(_modelId, null, _elements, _position, _rotation, _bottomFace, _model.CurrentPlayer);
                if (_deck == null) return;
                // The first member is looked up only to log its DeckId.
                var first = _deck.DeckState.Elements.Length > 0 ? _model.ElementById(_deck.DeckState.Elements[0]) : null;
                Config.Instance.Log.Debug(string.Format("Created local deck with id '{0}', elements deck id '{1}', position '{2}'.",
                    _deck, first?.State.DeckId, _position));
                
                Ralvitra.Client.Notifications.MasterCreateDeckNotification.Instance.Notify(_deck);
            }
        }

        /// <summary>
        /// Builds a deck locally from the given elements and moves every adopted member onto the
        /// deck's position, rotation and bottom face before notifying.
        /// </summary>
        private class RequestCreateDeckAction {
            private readonly Vector3 _position;
            private readonly Vector3 _rotation;
            private readonly int[] _elements;
            private readonly Model _model;
            private readonly byte _bottomFace;
            private readonly int _modelId;

            private int? _modelPersistentId;
            private Deck _deck;
            private Player _initiatedBy;

            public RequestCreateDeckAction(
                Model model,
                int[] elements,
                int modelId,
                Vector3 position,
                Vector3 rotation,
                byte bottomFace
                ) {
                if (elements == null || elements.Length == 0)
                    throw new ArgumentException("Empty elements not allowed for deck.");

                _model = model;
                _modelId = modelId;

                _elements = elements;
                if (_elements != null)
                    _elements = _elements.Distinct().ToArray();
                _position = position.OptimizeAccuracy();
                _rotation = rotation.OptimizeAccuracy();
                _bottomFace = bottomFace;

                _deck = null;
            }

            public void Execute() {
                if (_elements == null || _elements.Length == 0) return;

                Config.Instance.Log.Info("Create local deck with id: " + _modelId);
                LoadDeck();
            }

            private void LoadDeck() {
                var first = _model.ElementById(_elements[0]);
                if (first == null) {
                    Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", _elements[0]);
                    return;
                }

                var deckManifest = new ManifestInfo {
                    ElementId = _model.DeckManifest.ElementId,
                    ElementName = _model.DeckManifest.ElementName,
                    ElementType = _model.DeckManifest.ElementType,
                    Sounds = _model.DeckManifest.Sounds,
                    Atlases = _model.DeckManifest.Atlases,
                    BoundingBox = _model.DeckManifest.BoundingBox,
                    Preview = _model.DeckManifest.Preview,
                    Representation = first.Manifest.Representation
                };

                _deck = _model.AddByResource(deckManifest, _modelId, _initiatedBy, deckElement => {
                    if (_modelPersistentId != null) deckElement.Id = _modelPersistentId.Value;
                    if (_position != null) deckElement.State.Position = _position;
                    if (_rotation != null) deckElement.State.Rotation = _rotation;
                    deckElement.State.BottomFace = _bottomFace;
                }) as Deck;

                if (_deck != null) {
                    var elements = new List<int>(_elements.Length);
                    for (int i = 0; i < _elements.Length; i++) {
                        var element = _model.ElementById(_elements[i]);

                        // Ignore already nested elements
                        if (element.IsTemporarly) continue;

                        element.State.DeckId = _deck.Id;
                        // Members are moved onto the deck so they sit where the deck is. A null
                        // position or rotation leaves them in place.
                        if (_position != null) element.State.Position = _position;
                        if (_rotation != null) element.State.Rotation = _rotation;
                        element.State.BottomFace = _bottomFace;

                        elements.Add(element.Id);
                    }
                    _deck.DeckState.Elements = elements.ToArray();
                }

                // The notification is sent even when the deck is null.
                Ralvitra.Client.Notifications.RequestCreateDeckNotification.Instance.Notify(_deck);
            }
        }

        /// <summary>
        /// Replaces a deck's temporary id with the valid one, for the deck and for its member
        /// elements.
        /// </summary>
        private class ValidateDeckAction : Actions.DeckActionBase {
            private readonly int _temporaryId;
            private readonly int _validId;

            public ValidateDeckAction(Deck deck, int validId) : base(deck) {
                // The temporary id is captured before SwapDeckId changes deck.Id, so the event can
                // still report the old id.
                _temporaryId = deck.Id;
                _validId = validId;
            }

            public void Execute() {
                Config.Instance.Log.InfoFormat("Validating deck '{0}' with temporary id '{1}'.", _validId, _temporaryId);
                if (_deck == null) {
                    Config.Instance.Log.ErrorFormat("Error validating deck '{0}' with temporary id '{1}'.",
                        _validId, _temporaryId);
                    return;
                }

                // Members still tied to a seat are processed before the swap, because SwapDeckId
                // clears their Seat.
                ProcessSeatElements(_elementsInDeck.Where(e => e.State.Seat != null).ToArray());
                SwapDeckId();

                EventManager.Instance.Queue(new Events.DeckValidatedEvent(_deck, _model.CurrentPlayer, _temporaryId));
            }
            /// <summary>
            /// Every member gets the valid deck id and loses its seat link, which keeps the members
            /// in step with the deck's new id.
            /// </summary>
            private void SwapDeckId() {
                _deck.Id = _validId;
                foreach (var element in _elementsInDeck) {
                    element.State.DeckId = _validId;
                    element.State.Seat = null;
                }
            }
        }

        #endregion
    }
}
