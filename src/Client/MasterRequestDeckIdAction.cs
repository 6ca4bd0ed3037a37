/*
 * Obtains a persistent id for a new deck and answers the deck notification with it. Execute picks
 * a path by model mode: Setup asks the API for a setup element, Game and DemoGame ask for a party
 * element when ContentId is set, and Demo computes the id locally and accepts at once. On API
 * success the id is sent back as accepted and, in game modes with a deck manifest, the deck and
 * its member elements are saved to the party; on API failure a rejection is sent. Other modes, or
 * a game mode without ContentId, send nothing.
 */
using System;
using System.Collections;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class MasterRequestDeckIdAction
    {
        #region attributes

        /// <summary>
        /// Notification payload; NotifyDeckAccepted writes into it before it is sent back.
        /// </summary>
        IDictionary _data;
        Model _model;
        int[] _elements;
        Vector3 _position;
        Vector3 _rotation;
        byte _bottomFace;
        Player _player;
        /// <summary>
        /// Set by the demo path or NotifyDeckAccepted and read later by SaveDeck.
        /// </summary>
        int _persistantId;

        #endregion

        #region constructors

        public MasterRequestDeckIdAction(IDictionary data, Model model, int temporaryId,
            int[] elementsIds, Vector3 position, Vector3 rotation, byte bottomFace, Player createdBy)
        {
            this._data = data;
            this._model = model;
            this._elements = elementsIds;
            this._position = position;
            this._rotation = rotation;
            this._bottomFace = bottomFace;
            this._player = createdBy;
        }

        #endregion

        #region operations

        public void Execute()
        {
            Config.Instance.Log.Info("MCD Notification, Requesting deck id with API");

            IWebClient client = null;
            // Any mode without a case here leaves client null, so no request and no response are
            // sent.
            switch (this._model.Mode)
            {
                case ModelMode.Setup:
                    client = Extensions.ApiExtension.CreateSetupElement(_model.Setup.PublicId);
                    break;
                case ModelMode.Game:
                case ModelMode.DemoGame:
                    if (_model.ContentId.HasValue)
                    {
                        client = Extensions.ApiExtension.CreateGamePartyElement(_model.ContentId.Value);
                    }
                    break;
                case ModelMode.Demo:
                    // Example: elements with ids 3 and 7 give 8; with no elements the id is 1.
                    this._persistantId = this._model.Elements.Count > 0 ?
                        this._model.Elements.Max(e => e.Id) + 1 : 1; //starting from 1 in demo mode

                    this.NotifyDeckAccepted(this._persistantId);
                    break;
            }

            if (client != null)
            {
                client.OnComplete += RequestDeckId_OnComplete;
                client.OnError += RequestDeckId_OnError;

                client.Execute();
            }
        }

        void NotifyDeckRejected()
        {
            MasterCreateDeckNotification.Instance.SendMasterResponse(this._model, this._player, this._data, false);
        }

        /// <summary>
        /// Writes the accepted id into the payload under CallerId before sending, so receivers get
        /// the persistent id beside the temporary one.
        /// </summary>
        void NotifyDeckAccepted(int validId)
        {
            this._persistantId = validId;
            this._data[(byte)NotificationParameterCode.CallerId] = validId;

            MasterCreateDeckNotification.Instance.SendMasterResponse(this._model, this._player, this._data, true);
        }

        void RequestDeckId_OnComplete(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            ApiResponse response = client.Result<ApiResponse>();
            // A completed request with no parsed body sends neither an acceptance nor a rejection.
            if (response != null)
            {
                Config.Instance.Log.InfoFormat("Created new deck. Id: '{0}'", response.Id);
                this.NotifyDeckAccepted(response.Id);
                this.SaveDeck();
            }
        }

        void RequestDeckId_OnError(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            Config.Instance.Log.Error("MCD Notification, API response (on master): Failed to create new deck Id.", client.Error);
            this.NotifyDeckRejected();
        }

        private void SaveDeck()
        {
            // Only Game and DemoGame with a deck manifest are saved, so the Setup path stops here
            // after accepting.
            if ((this._model.Mode != ModelMode.Game && this._model.Mode != ModelMode.DemoGame) || this._model.DeckManifest == null)
                return;
            
            // Needs at least one element id; an empty array throws here. The first element is only
            // checked for existence.
            Element element = this._model.ElementById(this._elements[0]);
            if (element == null)
            {
                Config.Instance.Log.WarnFormat("First element in deck not found. Id: '{0}'", this._elements[0]);
                return;
            }

            var converter = Config.Instance.JsonConverter;
            int deckId = this._persistantId;

            // Deck-level states keyed by the new deck id: the deck manifest's element id,
            // position, rotation, bottom face and the member ids.
            var updateElements = new System.Collections.Generic.List<ElementPartyState>(
                new[] {
                new ElementPartyState { 
                    GameSetupElementId = deckId, 
                        Property = ElementProperty.ElementId,
                        Value = converter.From(this._model.DeckManifest.ElementId)
                }, 
                new ElementPartyState { 
                    GameSetupElementId = deckId, 
                        Property = ElementProperty.Position,
                        Value = converter.From(this._position)
                }, 
                new ElementPartyState {
                    GameSetupElementId = deckId, 
                        Property = ElementProperty.Rotation,
                        Value = converter.From(this._rotation)
                },
                new ElementPartyState {
                    GameSetupElementId = deckId, 
                        Property = ElementProperty.BottomFace,
                        Value = converter.From(this._bottomFace)
                },
                new ElementPartyState {
                    GameSetupElementId = deckId,
                        Property = ElementProperty.Elements,
                        Value = converter.From(this._elements)
                }});

            // Then three states per member: its deck id, the shared bottom face and a null seat.
            // Example: three members give 5 + 3 × 3 = 14 states.
            updateElements.AddRange(this._elements.Select(x => new ElementPartyState {
                GameSetupElementId = x, 
                Property = ElementProperty.DeckId, 
                Value = converter.From(deckId) }));

            updateElements.AddRange(this._elements.Select(x => new ElementPartyState {
                GameSetupElementId = x, 
                Property = ElementProperty.BottomFace, 
                Value = converter.From(this._bottomFace) }));

            updateElements.AddRange(this._elements.Select(x => new ElementPartyState
            {
                GameSetupElementId = x, 
                Property = ElementProperty.Seat, 
                Value = converter.From<int?>(null) }));

            // All states go in one update request, and its result is not handled.
            if (this._model.ContentId.HasValue)
                Extensions.ApiExtension.UpdateGamePartyElements(
                    this._model.ContentId.Value, updateElements.ToArray()).Execute();
        }

        #endregion

        /// <summary>
        /// Only the created id is read from the reply.
        /// </summary>
        private class ApiResponse
        {
            public Int32 Id { get; set; }
        }
    }
}
