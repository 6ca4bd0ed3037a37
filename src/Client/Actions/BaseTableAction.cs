/*
 * Loads a full table snapshot from a server response into the client model. Process clears the
 * model and copies host and player data. On reload it takes element states from the response;
 * otherwise it uses locally saved state where present. Elements are then sorted by manifest type:
 * plain pieces are created first, then one skybox and one table or surface, then bags and decks,
 * whose member ids are resolved against elements that already exist. Finally, seats collect their
 * elements, game info, text statuses and turn control are set up, and the response is kept in the
 * shared static LastResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;
using GameElements = Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
    internal partial class BaseTableAction
    {
        /// <summary>
        /// Shared by every instance. Process overwrites it at its end for each non-null response.
        /// </summary>
        protected static ApiResponse LastResponse;        
        protected readonly Model _model;
        /// <summary>
        /// When true, the server response wins: the saved turn player, the hot-seat seat
        /// reassignment and saved element states are all ignored.
        /// </summary>
        protected readonly bool _reload;

        protected BaseTableAction(Model model, bool reload = false)
        {
            _model = model;
            _reload = reload;
        }

        /// <summary>
        /// A null response leaves the model untouched. Order matters here. Seats are initialised
        /// before elements are placed. Bags and decks are built only after the elements they list
        /// exist, because their ids are looked up through the model. Seat contents are gathered
        /// last.
        /// </summary>
        protected void Process(ApiResponse response)
        {
            if (response == null)
                return;

            // Existing elements are cleared before anything from the snapshot is added.
            _model.ClearElements();

            // If the response is for a different setup than the one loaded, an unload event for
            // the current model is raised before the new data goes in.
            if (_model.Setup != null && _model.Setup.Id != response.SetupId)
                EventManager.Instance.Raise(new Model.Events.ModelUnloadRresourcesEvent(_model, _model.CurrentPlayer));
                        
            _model.HostUserId = response.HostUserId;
            _model.HostUserName = response.HostUserName;

            _model.MergePlayers(response.Players);

            // May be null. When present, it supplies the turn player and element states when not
            // reloading, and camera settings in every case.
            var savedState = _model.StateProvider.GetState();

            // Outside a reload, the saved current player colour replaces the server's. With no
            // saved state, the server value is kept.
            if (!_reload)            
                response.TurnbasedStateInfo.CurrentPlayerColor = savedState != null ? savedState.TurnbasedCurrentPlayer : response.TurnbasedStateInfo.CurrentPlayerColor;

            // In mobile hot-seat play, only the seat whose colour is on turn keeps a player (id
            // 1); every other seat's player is cleared.
            if (Config.Instance.IsMobile && Config.Instance.PlayMode == Services.Model.DemoZone.PlayMode.HotSeat && !_reload)
            {
                foreach (var seat in response.Seats)
                {
                    if (seat.Color == response.TurnbasedStateInfo.CurrentPlayerColor)
                    {
                        seat.PlayerId = 1;
                    }
                    else { seat.PlayerId = null; }
                }
            }

            // This runs even on reload. A seat takes saved cameras only when its colour has an
            // entry and that entry is not null; other seats keep the server's cameras.
            if (savedState != null && savedState.CameraSerttings != null)            
                foreach (var seat in response.Seats)
                {
                    if (!savedState.CameraSerttings.ContainsKey(seat.Color))
                        continue;
                    if (savedState.CameraSerttings[seat.Color] != null)
                        seat.Cameras = savedState.CameraSerttings[seat.Color];
                }

            _model.InitializeSeats(response.Seats);
            // Only the first Decks manifest is kept; it is null when the manifest has none.
            if (response.Manifest != null)
                _model.DeckManifest = response.Manifest
                    .FirstOrDefault(a => a.ElementType == GameElements.GameElementType.Decks);

            // Element loading needs non-empty elements and manifest in the response itself, even
            // when the saved state would supply the elements.
            if (response.Elements != null && response.Elements.Length > 0 && response.Manifest != null && response.Manifest.Length > 0)
            {
                // Example: not reloading, with saved Elements present, the saved list is loaded.
                // The response elements then only serve as the check above and as the source of
                // mobile card states.
                var elements = (_reload || savedState == null || savedState.Elements == null) ? response.Elements : savedState.Elements.ToArray();

                var containers = new List<ElementSetupState>(elements.Length);
                var decks = new List<ElementSetupState>(elements.Length);
                // Holds at most one element per type; a later element of the same type replaces an
                // earlier one.
                var uniqueObjects = new Dictionary<GameElements.GameElementType, ElementSetupState>();

                // Behaviour is keyed by public element id. Null entries are dropped, and a later
                // entry with the same id overwrites an earlier one.
                var elementsBehaviour = new Dictionary<long, BehaviourInfo>();
                if (response.ElementsBehaviour != null && response.ElementsBehaviour.Length > 0)
                {
                    foreach (var b in response.ElementsBehaviour)
                    {
                        if (b != null && b.Behaviour != null)
                            elementsBehaviour[b.PublicElementId] = b.Behaviour;
                    }
                }

                // Card states come from the response elements, not from the possibly saved list
                // chosen above.
                if (Config.Instance.IsMobile)
                    Mobile_ProcessCardStates(response);

                foreach (var element in elements)
                {
                    var manifest = response.Manifest
                        .FirstOrDefault(m => m.ElementId == element.ElementId);
                    // An element without a manifest is logged and skipped, so one bad entry does
                    // not stop the load.
                    if (manifest == null)
                    {
                        Config.Instance.Log.WarnFormat("Loading game: unable to find manifest by Id. Id: '{0}-{1}', Properties: '{2}'", element.GameSetupElementId, element.ElementId, element.Properties);
                        continue;
                    }

                    // Music boxes are not created on mobile.
                    if (Config.Instance.IsMobile && manifest.ElementType == GameElements.GameElementType.Musicboxes)
                    {                        
                        continue;
                    }

                    // Bags and decks are held back because their contents must already exist in
                    // the model when they are built below.
                    if (manifest.ElementType == GameElements.GameElementType.Bags)
                    {
                        containers.Add(element);
                        continue;
                    }

                    if (manifest.ElementType == GameElements.GameElementType.Decks)
                    {
                        decks.Add(element);
                        continue;
                    }

                    if (manifest.ElementType == GameElements.GameElementType.Skyboxes)
                    {
                        uniqueObjects[manifest.ElementType] = element;
                        continue;
                    }

                    // A game table and a surface exclude each other: whichever comes later in the
                    // list wins. Example: elements [Surface, GameTables] leave only the game
                    // table.
                    if (manifest.ElementType == GameElements.GameElementType.GameTables)
                    {
                        uniqueObjects[manifest.ElementType] = element;
                        uniqueObjects.Remove(GameElements.GameElementType.Surfaces);
                        continue;
                    }

                    if (manifest.ElementType == GameElements.GameElementType.Surfaces)
                    {
                        uniqueObjects[manifest.ElementType] = element;
                        uniqueObjects.Remove(GameElements.GameElementType.GameTables);
                        continue;
                    }

                    // Every remaining element is added straight away. The callback sets its id,
                    // restores state from the Properties string, computes magnetic points from the
                    // manifest, and attaches any behaviour found for its public id.
                    _model.AddByResource(manifest, element.GameSetupElementId, _model.CurrentPlayer,
                        a =>
                        {
                            a.Id = element.GameSetupElementId;
                            a.StateFromString(element.Properties);

                            a.MagneticPoints = Utils.GetMagneticPoints(a.Manifest);
                            BehaviourInfo behaviourInfo;
                            if (elementsBehaviour.TryGetValue(a.Manifest.PublicElementId, out behaviourInfo)
                                && behaviourInfo != null)
                                a.Behaviour = behaviourInfo;
                        });
                }

                // Unique objects are added after the regular elements and get the same
                // initialisation.
                if (uniqueObjects.Count > 0)
                    foreach (var element in uniqueObjects.Values)
                    {
                        var manifest = response.Manifest
                            .FirstOrDefault(m => m.ElementId == element.ElementId);
                        if (manifest == null)
                            continue;

                        _model.AddByResource(manifest, element.GameSetupElementId, _model.CurrentPlayer,
                                            a =>
                                            {
                                                a.Id = element.GameSetupElementId;
                                                a.StateFromString(element.Properties);
                                                a.MagneticPoints = Utils.GetMagneticPoints(a.Manifest);
                                                BehaviourInfo behaviourInfo;
                                                if (elementsBehaviour.TryGetValue(a.Manifest.PublicElementId, out behaviourInfo)
                                                    && behaviourInfo != null)
                                                    a.Behaviour = behaviourInfo;
                                            });
                    }

                if (containers.Count > 0)
                    foreach (var container in containers)
                    {
                        var manifest = response.Manifest
                            .FirstOrDefault(m => m.ElementId == container.ElementId);
                        if (manifest == null)
                            continue;

                        // The bag is created but not yet added to the model. The cast gives null
                        // if the result is not a ContainerBase, which leads to the warning below.
                        var resultContainer = _model.CreateByResource(manifest, container.GameSetupElementId,
                                                                    a =>
                                                                    {
                                                                        a.Id = container.GameSetupElementId;
                                                                        a.StateFromString(container.Properties);
                                                                        BehaviourInfo behaviourInfo;
                                                                        if (elementsBehaviour.TryGetValue(a.Manifest.PublicElementId, out behaviourInfo) 
                                                                            && behaviourInfo != null)
                                                                            a.Behaviour = behaviourInfo;
                                                                    }) as ContainerBase;
                        if (resultContainer != null && resultContainer.ContainerState != null && resultContainer.ContainerState.Elements != null)
                        {
                            // Ids that no longer resolve to a model element are dropped, and each
                            // element that remains records the bag's id as its DeckId. Example:
                            // contents [5, 9] where 9 is missing become [5].
                            var visibleElements = new List<int>(resultContainer.ContainerState.Elements.Length);
                            foreach (var elementId in resultContainer.ContainerState.Elements)
                            {
                                var element = _model.ElementById(elementId);
                                if (element == null)
                                    continue;

                                element.State.DeckId = resultContainer.Id;
                                visibleElements.Add(element.Id);
                            }

                            // Unlike a deck, a bag is added even when its filtered contents are
                            // empty.
                            resultContainer.ContainerState.Elements = visibleElements.ToArray();

                            _model.AddElementInternal(resultContainer, _model.CurrentPlayer);
                        }
                        else
                        {
                            Config.Instance.Log.WarnFormat("Loading game: skip incorrect container. Id: '{0}-{1}', Properties: '{2}'", container.GameSetupElementId, container.ElementId, container.Properties);
                        }
                    }

                if (decks.Count > 0)
                    foreach (var deck in decks)
                    {
                        var manifest = response.Manifest
                            .FirstOrDefault(m => m.ElementId == deck.ElementId);
                        if (manifest == null)
                            continue;

                        // Decks get only id and state, with no magnetic points or behaviour.
                        var resultDeck = _model.CreateByResource(manifest, deck.GameSetupElementId,
                                                                    a =>
                                                                    {
                                                                        a.Id = deck.GameSetupElementId;
                                                                        a.StateFromString(deck.Properties);
                                                                    }) as Deck;
                        // A deck is logged and left out of the model if it has no member ids, or
                        // if none of them resolve to an existing element.
                        if (resultDeck != null && resultDeck.DeckState != null && resultDeck.DeckState.Elements != null && resultDeck.DeckState.Elements.Length > 0)
                        {
                            var visibleElements = new List<int>(resultDeck.DeckState.Elements.Length);
                            foreach (var element in _model.ElementsById(resultDeck.DeckState.Elements))
                            {
                                if (element == null)
                                    continue;

                                element.State.DeckId = resultDeck.Id;
                                visibleElements.Add(element.Id);
                            }

                            resultDeck.DeckState.Elements = visibleElements.ToArray();
                            if (resultDeck.DeckState.Elements.Length > 0)
                                _model.AddElementInternal(resultDeck, _model.CurrentPlayer);
                            else
                                Config.Instance.Log.WarnFormat("Loading game: skip empty deck. Id: '{0}-{1}', Properties: '{2}'", deck.GameSetupElementId, deck.ElementId, deck.Properties);
                        }
                        else
                        {
                            Config.Instance.Log.WarnFormat("Loading game: skip empty deck. Id: '{0}-{1}', Properties: '{2}'", deck.GameSetupElementId, deck.ElementId, deck.Properties);
                        }
                    }

                // With all elements in place, each seat receives the elements whose state names
                // its position number.
                foreach (var seat in _model.Seats)
                {                    
                    var elementOnSeat = _model.Elements.Where(a => a.State != null && a.State.Seat == seat.PositionNo).ToArray();                        
                    seat.AddElementsInternal(elementOnSeat); 
                }
            }            

            // These steps run for every non-null response, even when element loading was skipped.
            InitializeGame(response);
            InitializeTextStatuses(response);
            InitializeTurnBased(response);

            LastResponse = response;

            DeselectIfSingle();
        }

        /// <summary>
        /// Does nothing when the response or its TurnbasedInfo is null. Otherwise it builds turn
        /// control from the mode and state, then copies the total paused seconds.
        /// </summary>
        internal void InitializeTurnBased(ApiResponse response)
        {
            if (response == null || response.TurnbasedInfo == null)
                return;

            _model.InitializeTurnControl(response.TurnbasedInfo.Mode, response.TurnbasedStateInfo);
            _model.TurnControl.State.OnPauseTotalSeconds = response.TurnbasedStateInfo.OnPauseTotalSeconds;
        }

        /// <summary>
        /// Model seats are matched to response seats by position. A seat missing from the response
        /// keeps its current text status.
        /// </summary>
        private void InitializeTextStatuses(ApiResponse response)
        {
            foreach (var seat in _model.Seats)
            {
                var seatState = response.Seats.FirstOrDefault(s => s.Position == seat.PositionNo);
                if (seatState != null)
                    seat.UserTextStatus.Init(seatState.CurrentTextStatus, seatState.HistoryTextStatuses);
            }
        }

        private void DeselectIfSingle()
        {
            // collapse selection when single attached user
            var onlinePlayers = _model.Players.Where(p => p.Seat != null && p.IsOnline).Count();
            // Counts players who are seated and online. Example: one such player gives 1, so the
            // method goes on; two give 2, and the selection stays.
            if (onlinePlayers > 1)
                return;

            // If the current player has no seat, the selection is kept.
            if (_model.CurrentPlayer.Seat == null)
                return;

            new DeselectAllElementsAction(_model).Execute();        
        }

        /// <summary>
        /// The player-count text is "3 players" or "1 player" when min equals max, and "2-4
        /// players" otherwise. The setup stores min and max in order even if the response swaps
        /// them. Decks and hand are allowed when no setup settings are sent.
        /// </summary>
        protected void InitializeGame(ApiResponse response)
        {
            _model.InitializeGame(

                // game info
                new Model.ModelInfo
                {
                    Title = response.GameName,
                    Description = response.SetupName,
                    Description2 = response.PlayersMin == response.PlayersMax
                    ? string.Format("{0} {1}", response.PlayersMin, response.PlayersMin > 1 ? "players" : "player")
                    : string.Format("{0}-{1} players", response.PlayersMin, response.PlayersMax),                    
                    TitleImageUrl = response.TitleImageUrl
                },

                // setup info
                new Model.SetupInfo
                {
                    Title = response.SetupName,
                    ZeroCamera = response.ZeroCamera,
                    PlayersMin = Math.Min(response.PlayersMin, response.PlayersMax),
                    PlayersMax = Math.Max(response.PlayersMin, response.PlayersMax),
                    BundleUrl = response.BundleUrl,
                    BundleSize = response.BundleSize,
                    AllowDecks = response.SetupSettings != null ? response.SetupSettings.AllowDecks : true,
                    AllowHand = response.SetupSettings != null ? response.SetupSettings.AllowHand : true,
                    Id = response.SetupId,
                    PublicId = response.SetupPublicId,
                    SetupStatuses = response.SetupTextStatuses,
                    TurnbasedInfo = response.TurnbasedInfo,
                    TableSettings = response.TableSettings,
                    FinishMode = response.FinishMode
                },
                response.GameRules,
                response.GamePartyId,
                response.Status,
                response.StatusModificationTimeUtc,
                response.Scores);
        }                

        /// <summary>
        /// Shape of the table snapshot read by Process. Besides elements and seats, its fields feed
        /// InitializeGame, turn control and text statuses.
        /// </summary>
        internal class ApiResponse
        {
            public ManifestInfo[] Manifest { get; set; }

            public ElementBehaviourInfo[] ElementsBehaviour { get; set; }

            public ElementSetupState[] Elements { get; set; }

            public GameTableSeat[] Seats { get; set; }

            public Client.Extensions.ApiExtension.TablePlayer[] Players { get; set; }

            public int GameTableId { get; set; }

            public int? GamePartyId { get; set; }

            public GamePartyStatus Status { get; set; }        
                                    
            public string SetupName { get; set; }

            public int SetupId { get; set; }

            public int SetupPublicId { get; set; }
            
            public string GameName { get; set; }            

            public string TitleImageUrl { get; set; }

            public int PlayersMin { get; set; }

            public int PlayersMax { get; set; }

            public string BundleUrl { get; set; }

            public int BundleSize { get; set; }

            public DateTime StatusModificationTimeUtc { get; set; }

            public ApiExtension.SetupSettings SetupSettings { get; set; }

            public string ZeroCamera { get; set; }

            public string[] SetupTextStatuses { get; set; }

            public TurnbasedInfo TurnbasedInfo { get; set; }

            public TurnbasedStateInfo TurnbasedStateInfo { get; set; }

            public GameTableSettings TableSettings { get; set; }

            public long? HostUserId { get; set; }

            public string HostUserName { get; set; }

            public GameRulesInfo GameRules { get; set; }

            public GameFinishMode FinishMode { get; set; }

            public GamePartyScore[] Scores { get; set; }
        }

    }
}
