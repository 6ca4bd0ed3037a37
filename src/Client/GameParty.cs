/*
 * Tracks one party's id, status, scores and status time, and turns start, pause, resume, finish,
 * confirm and reset requests into server actions keyed by the model's ContentId, not the party id.
 * Each request returns false and sends nothing when the model is gone, ContentId is missing, or
 * the current Status is not allowed for it; otherwise it executes the action and returns true.
 * None of them changes Status, which only changes through the internal setter. Dispose drops the
 * model, so every later status-checked request returns false.
 */
using System;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class GameParty : IDisposable
    {
        #region constructors

        /// <summary>
        /// The scores array is kept as passed, including null.
        /// </summary>
        public GameParty(Model model, int gamePartyId, GamePartyStatus gamePartyStatus, GamePartyScore[] scores)
        {
            this._model = model;
            this._gamePartyId = gamePartyId;
            this._gamePartyStatus = gamePartyStatus;

            this._scores = scores;
        }

        #endregion
        #region attributes

        private Model _model;
        private Int32 _gamePartyId;
        private GamePartyStatus _gamePartyStatus;

        private GamePartyScore[] _scores;

        #endregion

        #region properties
        /// <summary>
        /// Dispose sets this to 0.
        /// </summary>
        public Int32 Id
        {
            get
            {
                return this._gamePartyId;
            }
        }

        public GamePartyScore[] Scores
        {
            get
            {
                return this._scores;
            }
            internal set
            {
                this._scores = value;
            }
        }

        public GamePartyStatus Status
        {
            get
            {
                return this._gamePartyStatus;
            }
            internal set
            {
                this._gamePartyStatus = value;
            }
        }

        /// <summary>
        /// Set by Game right after construction and left unchanged by Dispose.
        /// </summary>
        public DateTime StatusModificationTimeUtc { get; set; }

        
        #endregion
        #region operations

        /// <summary>
        /// Unlike the other requests, this checks neither the model, ContentId nor Status before
        /// executing.
        /// </summary>
        public void SyncScores()
        {
            SyncPlayersScoreAction action = new SyncPlayersScoreAction(this._model);
            action.Execute();
        }

        public Boolean Start()
        {
            if (this._model != null && this._model.ContentId.HasValue)
            {
                // Start is accepted from Unknown, Awaiting, Frozen and Scoring; Playing, Finished
                // and every other status fall through to false.
                switch (this.Status)
                {
                    case GamePartyStatus.Unknown:
                    case GamePartyStatus.Awaiting:
                    case GamePartyStatus.Frozen:
                    case GamePartyStatus.Scoring:
                        StartGamePartyAction action = new StartGamePartyAction(this._model, this._model.ContentId.Value);
                        action.Execute();
                        return true;
                }
            }

            return false;
        }
        
        public Boolean Pause()
        {
            if (this._model != null && this._model.ContentId.HasValue)
            {
                // Only a Playing party can be paused.
                switch (this.Status)
                {
                    case GamePartyStatus.Playing:
                        PauseGamePartyAction action = new PauseGamePartyAction(this._model, this._model.ContentId.Value);
                        action.Execute();
                        return true;
                }
            }

            return false;
        }

        public Boolean Resume()
        {
            // Sends the same start action, so it follows Start's status rules, Frozen included.
            return Start();
        }

        public Boolean Finish()
        {
            if (this._model != null && this._model.ContentId.HasValue)
            {
                // Finish is accepted from Playing or Frozen only.
                switch (this.Status)
                {
                    case GamePartyStatus.Playing:
                    case GamePartyStatus.Frozen:
                        FinishGamePartyAction action = new FinishGamePartyAction(this._model, this._model.ContentId.Value);
                        action.Execute();
                        return true;
                }
            }

            return false;
        }

        public Boolean ConfirmFinish(GamePartyScore[] scores)
        {
            if (this._model != null && this._model.ContentId.HasValue)
            {
                // Accepts Scoring as well, unlike Finish: a party in Scoring gets false from
                // Finish but true here. The scores are passed through unchecked.
                switch (this.Status)
                {
                    case GamePartyStatus.Playing:
                    case GamePartyStatus.Frozen:
                    case GamePartyStatus.Scoring:
                        ConfirmFinishGamePartyAction action = new ConfirmFinishGamePartyAction(this._model, this._model.ContentId.Value, scores);
                        action.Execute();
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reset is allowed from every status but Archived and ReadyCheck.
        /// </summary>
        public Boolean Reset()
        {
            if (this._model != null && this._model.ContentId.HasValue)
            {
                switch (this.Status)
                {
                    case GamePartyStatus.Unknown:
                    case GamePartyStatus.Awaiting:
                    case GamePartyStatus.Playing:
                    case GamePartyStatus.Frozen:
                    case GamePartyStatus.Scoring:
                    case GamePartyStatus.Finished:
                        new ResetGamePartyAction(this._model, this._model.ContentId.Value).Execute();
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Status goes back to Unknown and the id to 0, while Scores and the status time keep their
        /// values.
        /// </summary>
        public void Dispose()
        {
            this._model = null;
            this._gamePartyStatus = GamePartyStatus.Unknown;
            this._gamePartyId = 0;
        }
        #endregion
    }
}
