/*
 * Execute builds a snapshot of the setup and sends it in one save call. The snapshot has one entry
 * per model element with its manifest id, element id and serialized state, and one entry per seat
 * with position, color, camera JSON and the ids of its elements. The setup's deck and hand flags
 * and its zero camera go with it. If no element entries result, it logs and queues a failure
 * notification without calling the server. The Publish flag is passed along and picks which
 * success code is queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Extensions;
using static Ralvitra.Client.Model.Events;
using static Ralvitra.Client.Model;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class SaveSetupAction : IAction
	{
		private readonly Model _model;
		/// <summary>
		/// Nothing in this class sets Publish to true; as a protected field it can only be changed
		/// by a derived class.
		/// </summary>
		protected bool Publish = false;
		
		public SaveSetupAction(Model model)
		{
			if (model == null) throw new ArgumentNullException("model");
			_model = model;
		}

		public virtual ActionType Type
		{
		    get { return ActionType.SaveSetup; }
		}

		public void Execute()
		{
			// Outside Setup mode, or without a setup, nothing is saved or notified.
			if (_model.Mode != ModelMode.Setup || _model.Setup == null)
				return;

			var gameSetupElements = new List<ElementSetupState>();

			foreach (var element in _model.Elements)
			{
				var deck = element as Deck;
				// Decks with no state or no cards are skipped; every other element is saved. For
				// example, one card and one empty deck give a single entry.
				if (deck != null)
				{
					if (deck.DeckState == null || deck.DeckState.Elements == null || 
						deck.DeckState.Elements.Length == 0) 
					{
						continue;
					}
				}

                Config.Instance.Log.InfoFormat("Saving setup element with id {0}.", element.Manifest.ElementId);
				gameSetupElements.Add(new ElementSetupState()
				{
					ElementId = (int)element.Manifest.ElementId,
					GameSetupElementId =  element.Id, 
					Properties = element.StateToString()
				});
			}

	        if (gameSetupElements.Count == 0)
	        {
                Config.Instance.Log.Error(string.Format("Failed to save setup. Setup has no elements. Setup: '{0}'", _model.ContentId));

                EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.SetupSaveFailed));
	        }
	        else
	        {
				// Seat entries list only non-temporary element ids, though the element loop above
				// does not filter temporary elements.
				var seats = _model.Seats.Select(s => new SeatState()
				{
					Position = s.PositionNo,
					Color = s.Color,
					DefaultCamera = s.DefaultCamera.ToJson(),
                    Elements = s.Elements.Where(e => !e.IsTemporarly).Select(e => e.Id).ToArray()
				}).ToArray();

                foreach (var seatState in seats)
                {
                    Config.Instance.Log.DebugFormat("Save seat {0}, position {1}", seatState.Color, seatState.Position);
                }

                var webCall = ((long)_model.Setup.PublicId).SaveSetup(new ApiExtension.SetupSettings()
                {
                    AllowDecks = _model.Setup.AllowDecks,
                    AllowHand = _model.Setup.AllowHand
                },
				gameSetupElements.ToArray(), seats, _model.Setup.ZeroCamera, Publish);
				webCall.OnComplete += SaveSetup_OnComplete;
				webCall.OnError += SaveSetup_OnError;
				webCall.Execute();

                Config.Instance.Log.DebugFormat("Saving setup: elements - '{0}'", gameSetupElements.Count);
			}
		}

		private void SaveSetup_OnComplete(object sender, EventArgs e)
		{
			Config.Instance.Log.DebugFormat("Setup successfully saved. Setup: '{0}'", _model.ContentId);
			
			EventManager.Instance.Queue(new SystemNotificationEvent(Publish ? SystemNotificationCode.SetupSavedAndPublished : SystemNotificationCode.SetupSaved));
		}

		private void SaveSetup_OnError(object sender, EventArgs e)
		{
			var webCall = (IWebClient)sender;
			Config.Instance.Log.Error(string.Format("Failed to save setup. Setup: '{0}'", _model.ContentId), webCall.Error);
			
			EventManager.Instance.Queue(new SystemNotificationEvent(SystemNotificationCode.SetupSaveFailed));
		}
	}
}
