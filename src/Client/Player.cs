using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;
using DemoZone = Ralvitra.Services.Model.DemoZone;

namespace Ralvitra.Client
{
	/// <summary>
	/// Represents a Player that joined the game.
	/// </summary>
	public class Player : IDisposable
	{
		private Model _model;
		private readonly CameraSettings[] _cameraPresets;

		internal Player(Model model)
		{
			_model = model;
			Tags = new Dictionary<string, object>();
			// Both identifiers start at -1 so an unset player never matches a real user id; Host
			// also requires Id > 0.
			Id = NetworkId = -1;
			DisplayName = string.Empty;
			Status = PlayerStatus.Offline;			
			Cursor = new Cursor(this);
			// Nine preset slots; the setter copies at most this many and never resizes the array.
			_cameraPresets = new CameraSettings[9];
			AfkStatus = AfkStatus.Here;
			SteamId = 0;
			Platform = UnityPlatformType.Undefined;
		}

        /// <summary>
        /// Gets or sets the player's camera presets
        /// </summary>
        public CameraSettings[] CameraPresets
        {
            // A seated player reads the seat's presets, so the local array only matters while
            // observing.
            get
            {
                if (Seat == null)
                {
                    return _cameraPresets;
                }

                return Seat.CameraPresets;
            }
            internal set
            {
                // Copies min(9, value.Length) entries, e.g. a 4-item array overwrites slots 0 to 3
                // and leaves 4 to 8 as they were; a null value throws.
                for (int i = 0; i < Math.Min(_cameraPresets.Length, value.Length); ++i)
                {
                    _cameraPresets[i] = value[i];
                }
            }
        }

		public bool IsMaster { get; internal set; }
		/// <summary>
		/// Gets the player's identifier.
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Gets or sets the player's name.
		/// </summary>
		public string DisplayName { get; set; }
		/// <summary>
		/// Gets or sets the player's avatar URI.
		/// </summary>
		public string AvatarUri { get; set; }
		/// <summary>
		/// Gets or sets player platform (PC, Mac or Mobile).
		/// </summary>
		public UnityPlatformType Platform { get; set; }
		/// <summary>
		/// A player is a Host if he/she was the first connected to the game.
		/// The host is the only player that can perform some critical actions e.g. start game session.
		/// </summary>
		public bool Host {
			get {
				// False while HostUserId is unset or Id is still -1 or 0, so an unassigned player
				// is never taken for the host.
				return _model != null && Id > 0 && _model.HostUserId.HasValue ? _model.HostUserId.Value == Id : false;
			}
		}
		/// <summary>
		/// Gets or sets status for player.
		/// </summary>
		public PlayerStatus Status { get; set; }
		/// <summary>
		/// Get or sets player afk status.
		/// </summary>
		public AfkStatus AfkStatus { get; set; }
		/// <summary>
		/// Gets or sets player SteamID32.
		/// </summary>
		public Int64 SteamId { get; set; }

		/// <summary>
		/// A player is Online when it has an active connection ready to exchange messages.
		/// </summary>
		public bool IsOnline { get { return Status == PlayerStatus.Online; } }
		/// <summary>
		/// Player's cursor associated with him.
		/// </summary>
		public Cursor Cursor { get; internal set; }
		/// <summary>
		/// Some information about player
		/// </summary>
		public IDictionary<string, object> Tags { get; private set; }
		/// <summary>
		/// Gets player's seat if player is sitting as a player.
		/// If a player is observing the session, the propery will be null.
		/// </summary>
		public Seat Seat { get; private set; }
		/// <summary>
		/// Sets player's seat.  NOTE: use this method only for client usage.
		/// </summary>
		public void SetSeat(Seat seat)
		{
			Seat = seat;
		}

		public SeatColor Color
		{
			get
            {
                Seat seat = Seat;
				// Observers have no seat and report SeatColor.Unknown.
				return seat != null ? seat.Color : SeatColor.Unknown;
			}
		}

		/// <summary>
		/// Leaves the current seat, current game control.
		/// </summary>
		public void Leave()
		{
			if (Seat != null) Seat.Leave();
		}

        /// <summary>
        /// Promote player to host.
        /// </summary>
		public void PromoteToHost()
		{
			//selected player is allready host
			if(Id == _model?.CurrentPlayer?.Id) return;

			if(_model != null)
				new PromoteHostAction(this).Execute();

		}

		/// <summary>
		/// Accepet being promoted as an host. ONLY available for current player.
		/// </summary>
		public void AcceptHost()
		{
		}

		/// <summary>
		/// Decline being promoted as an host. ONLY available for current player.
		/// </summary>
		public void DeclineHost()
		{
		}

		/// <summary>
		/// Quits the game. ONLY available for current player.
		/// </summary>
		public void QuitApp()
		{
			// Only the local player may quit; calls on other Player objects do nothing.
			if(_model != null && this == _model.CurrentPlayer)
                new ExitGameAction(this).Execute();
		}

		/// <summary>
		/// Set player afk status.
		/// </summary>
		public void SetAfk(AfkStatus status)
		{
			// AFK status is stored on the seat, so observers cannot change it.
			if(Seat == null)
				return;

			new SetAfkStatusAction(Seat, status)
				.Execute();
		}

        /// <summary>
        /// Removes player camera preset.
        /// </summary>
        /// <param name="presetIndex">Preset index</param>
        public void RemoveCameraPreset(int presetIndex)
        {
            new SavePlayerCameraSettingsAction(this, presetIndex, null).Execute();
        }

        /// <summary>
        /// Saves player camera preset.
        /// </summary>
        /// <param name="presetIndex">Preset index</param>
        /// <param name="position">Position of the camera</param>
        /// <param name="angle">Angle of the camera</param>
        /// <param name="zoom">Zoom of the camera</param>
        /// <param name="rotation">Rotation of the camera</param>
        public void SaveCameraPreset(int presetIndex, Vector3 position, float angle, float zoom, float rotation)
        {
            new SavePlayerCameraSettingsAction(this, presetIndex, new CameraSettings(position, angle, zoom, rotation)).Execute();
        }

		/// <summary>
		/// Describes, that player can interact with scene (for appropriate mode and game-party status combination). For example:
		/// for playing mode, player can interact only for playing game party (when playing does begin).
		/// </summary>
		public bool AbleInteractWithScene()
		{
			// not current player is observer
			if(_model.Mode == ModelMode.Demo && 
			  (_model.CurrentPlayer == null || _model.CurrentPlayer.Seat == null))
				return false;

			// Outside play modes, or with no current game, interaction defaults to allowed unless
			// strict turn control below denies it.
			var abilityToInteract = true;
			// game and player join the game party
			var playMode = _model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame;
			var hasGame = _model.CurrentGame != null;
			if(playMode && hasGame)
			{
				// game party
				var hasParty = _model.CurrentGame.CurrentParty != null;
				// player is owner of actions
				var isSeated = Seat != null;
				// Scoring counts as playing so seated players can still act while scores are being
				// settled.
				var gameIsPlaying = hasParty &&
						(_model.CurrentGame.CurrentParty.Status == GamePartyStatus.Playing ||
						_model.CurrentGame.CurrentParty.Status == GamePartyStatus.Scoring);


				// can interact
				abilityToInteract = hasParty & isSeated & gameIsPlaying;
			}

			// Turn checking only for turns control is defined.
			if(_model.TurnControl != null &&
			   _model.TurnControl.IsAllowed &&
			   _model.TurnControl.CurrentStep != null &&
			   _model.TurnControl.CurrentStep.TurnControlType == TurnControlType.TurnByTurn &&
			   _model.TurnControl.CurrentStep.TurnByTurnControl.Strict)
				abilityToInteract = abilityToInteract && _model.TurnControl.IsMakingTurnCurrent;

			// Strict turn-by-turn mode further limits interaction to the player whose turn is
			// current.
			return abilityToInteract;
		}

		/// <summary>
		/// Describes, that player can join to seat (for appropriate mode and game-party status combination). For example:
		/// for play mode, player can join the seat when game party status is awaiting (not started) or frozen etc.
		/// </summary>
		public bool AbleJoinSeat(Seat seat)
		{
			if(seat == null || _model == null)
				return false;

			// An occupied seat is never offered, whatever the mode.
			var seatAlreadyTaken = seat.PlayerId.HasValue;
			if(seatAlreadyTaken)
				return false;

			// Demo modes allow any free seat regardless of party state.
			if(_model.Mode == ModelMode.Demo || _model.Mode == ModelMode.DemoGame)
				return true;

			var isGame = _model.Mode == ModelMode.Game;
			if(!isGame)
				return false;

			// Only Finished and Scoring block joining; a game with no party yet lets anyone sit.
			// CurrentGame is assumed non-null here.
			bool result = 
				_model.CurrentGame.CurrentParty == null || 
				(_model.CurrentGame.CurrentParty != null && (_model.CurrentGame.CurrentParty.Status == GamePartyStatus.Awaiting ||
				                                             _model.CurrentGame.CurrentParty.Status == GamePartyStatus.Playing ||
				                                             _model.CurrentGame.CurrentParty.Status == GamePartyStatus.Unknown ||
				                                             _model.CurrentGame.CurrentParty.Status == GamePartyStatus.Frozen));

			return result;
		}

		public IAction[] GetMainActions()
		{
			var actions = new List<IAction>();
			if(_model == null)
				return actions.ToArray();

            switch(_model.Mode)
            {
                case ModelMode.DemoGame:
                    // restart for any player
			        if(_model.CurrentGame != null && _model.CurrentGame.CurrentParty != null && _model.CurrentPlayer.Seat != null && _model.ContentId != null)
			        {
			            if(_model.CurrentGame.CurrentParty.Status == GamePartyStatus.Awaiting && _model.HasPlayersOnseats)
			                actions.Add(new StartGamePartyAction(_model, _model.ContentId.Value));
			
			            actions.Add(new ResetGamePartyAction(_model, _model.ContentId.Value));
			        }

			        if(!Config.Instance.IsWebGl)
				        actions.Add(new ShowSettingsDialogAction(_model));

                    // Leave is offered only when this seat really belongs to this player, not just
                    // when a seat reference is set.
                    if (Seat != null && Seat.PlayerId == Id)
                    {
                        actions.Add(new LeaveSeatAction(false, Seat, true));
                    }

                    actions.Add(new ExitGameAction(this));
                    break;
                case ModelMode.Game:
                    // manage party (host)
                    if((Host ||
                       (_model.Setup.TableSettings.AllowManageParty && Seat != null && Seat.HasPlayer()) ||
                       (_model.HostUserId == _model.CurrentPlayer.Id)) && _model.CurrentGame != null)
                    {
                        // ContentId is assumed set in game mode; a null value throws here.
                        long content = _model.ContentId.Value;
                        if (_model.CurrentGame.CurrentParty != null)
                        {
                            switch (_model.CurrentGame.CurrentParty.Status)
                            {
                                case GamePartyStatus.Awaiting:
                                    if (_model.HasPlayersOnseats)
                                        actions.Add(new StartGamePartyAction(_model, content));
                                    actions.Add(new ResetGamePartyAction(_model, content));
                                    break;
                                case GamePartyStatus.Playing:
                                    // Hot-seat play has no pause or finish, only reset.
                                    if (Config.Instance.PlayMode != DemoZone.PlayMode.HotSeat)
                                    {
                                        actions.Add(new PauseGamePartyAction(_model, content));
                                        actions.Add(new FinishGamePartyAction(_model, content));
                                    }
                                    actions.Add(new ResetGamePartyAction(_model, content));
                                    break;
                                case GamePartyStatus.Frozen:
                                    if (_model.HasPlayersOnseats)
                                        actions.Add(new ResumeGamePartyAction(_model, content));
                                    actions.Add(new ResetGamePartyAction(_model, content));
                                    break;
                                case GamePartyStatus.Unknown:
                                case GamePartyStatus.Finished:
                                    actions.Add(new ResetGamePartyAction(_model, content));
                                    break;
                                case GamePartyStatus.Scoring:
                                    // Scoring can only be resumed, not reset, from this menu.
                                    actions.Add(new ResumeGamePartyAction(_model, content));
                                    break;
                            }
                        }
                        else
                        {
                            if (_model.HasPlayersOnseats)
                                actions.Add(new StartGamePartyAction(_model, content));
                        }
                        // Abandoning stays host-only even when party management is shared.
                        if(Host ||_model.HostUserId == _model.CurrentPlayer.Id)
                            actions.Add(new AbandonGamePartyAction(_model, content));
                    }

                    if (Seat != null && Seat.PlayerId == Id)
                    {
                        actions.Add(new LeaveSeatAction(false, Seat, true));
                    }

                    if(!Config.Instance.IsWebGl)
                        actions.Add(new ShowSettingsDialogAction(_model));
                
                    actions.Add(new ExitGameAction(this));
				
                    break;
                case ModelMode.Demo:
			        if(_model.ContentId != null)
			        {
			            // Mobile gets reset in place of restart and has no settings dialog.
			            if(!Config.Instance.IsMobile)
				            actions.Add(new RestartGamePartyAction(_model, _model.ContentId.Value));
			            else
				            actions.Add(new ResetGamePartyAction(_model, _model.ContentId.Value));
			        }

			        if (!Config.Instance.IsWebGl && !Config.Instance.IsMobile)
			        {
				        actions.Add(new ShowSettingsDialogAction(_model));
			        }

			        if (!Config.Instance.IsMobile)
                    {
					    actions.Add(new LearnMoreAction(this));
					}
				    else
					{
						actions.Add(new ShowRulesAction(_model));
					    actions.Add(new GoToMenuAction(_model));
					}

                    break;

                case ModelMode.Setup:
                    actions.Add(new SaveSetupAction(_model));
                    actions.Add(new SaveAndPublishSetupAction(_model));
                    actions.Add(new ShowSettingsDialogAction(_model));

                    actions.Add(new ExitGameAction(this));
			    break;

                case ModelMode.Preview:
                    actions.Add(new ExitGameAction(this));
			    break;
            }

			return actions.ToArray();
		}

		public IAction GetFriendAction(ActionType type, long userId)
		{
			var actions = new List<IAction>();

			switch(type)
			{
				case ActionType.AddFriend:
					{
						actions.Add(new AddFriendAction(userId));
						break;
					}
				case ActionType.RemoveFriend:
					{
						actions.Add(new RemoveFriendAction(userId));
						break;
					}
			}

			// One action per type; any other ActionType yields null.
			return actions.FirstOrDefault();
		}

		public IAction[] GetSeatActions(Seat target)
		{
			var actions = new List<IAction>();
			
			if(_model == null || target == null)
				return actions.ToArray();

			var hasPlayer = target.HasPlayer();

			// current player is seated in some seat
			bool currentPlayerIsSeated = Seat != null;
			// target is the same seat for the current player
			bool targetSameAsCurrentPlayerSeat = target.IsCurrentPlayerSeat();
			// checking the status of the player
			bool isPlayerOnline = hasPlayer && target.Player.Status == PlayerStatus.Online;
			// check vacant seat colors
			bool haveFreeColors = _model.Seats.FirstOrDefault(s => !s.HasPlayer()) != null;
			// Free colors are those not used by an occupied seat, leaving out Undefined; e.g. with
			// 8 real colors and 3 taken, 5 remain.
			var takenColors = _model.Seats.Where(s => s.HasPlayer()).Select(e => e.Color).ToArray();
			var vacantColors = Enum.GetValues(typeof(SeatColor)).Cast<SeatColor>().Where(value => value != SeatColor.Unknown).Except(takenColors).ToArray();
			// True when any seat is empty or any color is unused by an occupied seat.
			bool haveVacantColors = haveFreeColors || vacantColors.Length >= 1;

			// True for an empty seat too, so the leave action treats it as someone else's seat.
			bool isSeatTakenByOtherPlayer = !target.PlayerId.HasValue || target.PlayerId != _model.CurrentPlayer.Id;

			switch(_model.Mode)
			{
			case ModelMode.DemoGame:

				if(hasPlayer)
				{
					actions.Add(new LeaveSeatAction(isSeatTakenByOtherPlayer, target, false));
				}

				if(currentPlayerIsSeated && haveFreeColors)
				{
					actions.Add(new SeatRequestColorChangeAction(target));
				}

				break;

			case ModelMode.Game:

				if (Config.Instance.PlayMode == DemoZone.PlayMode.HotSeat)
				{
					//no seat menu
					break;
				}

				// leave seat (free that place)
				if (hasPlayer)
				{
					// Players may free their own seat; others' seats need host rights or a seated
					// player at a table that allows player management.
					if(Host || targetSameAsCurrentPlayerSeat || _model.Setup.TableSettings.AllowManagePlayers && _model.CurrentPlayer.Seat != null && _model.CurrentPlayer.Seat.HasPlayer())
						actions.Add(new LeaveSeatAction(isSeatTakenByOtherPlayer, target, false));
				}

				// change color
				if (haveFreeColors && (Host || (_model.Setup.TableSettings.AllowManagePlayers && _model.CurrentPlayer.Seat != null && _model.CurrentPlayer.Seat.HasPlayer())) ||
					(haveVacantColors &&(Host || _model.Setup.TableSettings.AllowManagePlayers && _model.CurrentPlayer.Seat != null && _model.CurrentPlayer.Seat.HasPlayer())))
				{
					actions.Add(new SeatRequestColorChangeAction(target));
				}

				if(target.Player != null)
					Config.Instance.Log.DebugFormat("<color=green>PromoteHostAction check</color>  target.Player.Status {0}, Id {1}", target.Player.Status, Id);

				break;
			case ModelMode.Setup:

				actions.Add(new SeatRequestCameraUpdateAction(target));
				actions.Add(new GoToSeatCameraAction(target));
				actions.Add(new SeatRequestColorChangeAction(target));

				// remove seat
				if (target.HandSize == 0 && _model.Seats.Count() > 2)
					actions.Add(new RemoveSeatAction(target));

				// add seat
				if (_model.Seats.Count() < 8)
				{
					actions.Add(new AddSeatAction(target));
				}
				break;
			}

			return actions.ToArray();
		}


		public bool SendChatMessage(string text)
		{
			if(_model != null && !string.IsNullOrEmpty(text))
			{
				// Chat needs a content id and only works in Game, Demo or DemoGame modes; returns
				// false without sending otherwise.
				if(!_model.ContentId.HasValue)
					return false;

				if(_model.Mode != ModelMode.Game && _model.Mode != ModelMode.Demo && _model.Mode != ModelMode.DemoGame )
					return false;

				var content = _model.ContentId.Value;

				new SendChatMessageAction(this, content, text).Execute();
				return true;
			}
			return false;
		}

		internal Model Model { get { return _model; } }
        public int NetworkId { get; set; }

	    public void Dispose()
	    {
			// Clearing _model turns later model-dependent calls into no-ops or false, though
			// PromoteToHost and AbleInteractWithScene still read it.
			_model = null;
			Id = NetworkId = -1;
			SteamId = 0;
			IsMaster = false;
			Status = PlayerStatus.Offline;
		}

		public string UniqueId()
		{
			// Pairs user and network id, e.g. "42-7"; both are -1 after Dispose, giving "-1--1".
			return string.Format("{0}-{1}", Id, NetworkId);
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", DisplayName, Id);
		}
	}
}
