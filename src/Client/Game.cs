/*
 * Holds the rules and the current party of a game bound to a Model. The constructor and
 * InitializeParty replace the party, always disposing the previous one first, and a null party id
 * leaves CurrentParty null. Start asks the server to start the party for the model's ContentId.
 * Dispose clears the model, rules and party.
 */
using System;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class Game : IDisposable
    {
        #region constructors

        internal Game(Model model, GameRulesInfo rules, int? gamePartyId, GamePartyStatus gamePartyStatus, DateTime statusModificationTimeUtc, GamePartyScore[] scores)
        {
            this.Model = model;

            this.Rules = rules;
            this.InitializeParty(gamePartyId, gamePartyStatus, statusModificationTimeUtc, scores);
        }

        #endregion

        #region operations

        public bool Start()
        {
            // After Dispose the model is null, so Start returns false without sending a request;
            // it also returns false when the model has no ContentId.
            if (this.Model == null || !this.Model.ContentId.HasValue)
                return false;

            StartGamePartyAction action = new StartGamePartyAction(this.Model, this.Model.ContentId.Value);
            action.Execute();

            return true;
        }

        #endregion

        #region properties

        internal Model Model { get; private set; }

        public GameRulesInfo Rules { get; private set; }

        public GameParty CurrentParty { get; private set; }

        #endregion


        public void Dispose()
        {
            this.Model = null;
            this.Rules = null;
            this.DisposeParty();
        }

        internal void InitializeParty(int? gamePartyId, GamePartyStatus gamePartyStatus, DateTime statusModificationTimeUtc, GamePartyScore[] scores)
        {
            // Disposing first means a call with a null id still clears any earlier party.
            this.DisposeParty();

            Config.Instance.Log.DebugFormat("InitializeParty: partyId {0}, gamePartyStatus {1}", gamePartyId, gamePartyStatus);

            if (gamePartyId.HasValue)
            {
                // The status time is set through an initializer because GameParty's constructor
                // does not take it.
                this.CurrentParty = new GameParty(this.Model, gamePartyId.Value, gamePartyStatus, scores)
                    {StatusModificationTimeUtc = statusModificationTimeUtc};
            }
        }

        private void DisposeParty()
        {
            if (this.CurrentParty != null)
            {
                this.CurrentParty.Dispose();
                this.CurrentParty = null;
            }
        }
    }

}
