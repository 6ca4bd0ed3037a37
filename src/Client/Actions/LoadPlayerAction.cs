/*
 * Loads a player's profile by id, adds it to the model and then runs follow-up actions. The
 * follow-ups run once the reply is handled, whether or not a user came back, and turn control is
 * updated last. On a failed request neither happens; only an error is logged.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    public class LoadPlayerAction : IAction
    {
        private readonly long _playerId;
        private readonly Model _model;
        private readonly IAction[] _actions;

        public LoadPlayerAction(Model model, long playerId, params IAction[] actions)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
            _playerId = playerId;
            // Null becomes an empty array and null entries are skipped when run, so passing no
            // follow-up actions is valid.
            _actions = actions ?? new IAction[0];
        }

        public ActionType Type
        {
            get { return ActionType.LoadPlayer; }
        }

        public void Execute()
        {
            var webClient = _playerId.PlayerById();
            webClient.OnComplete += LoadPlayer_OnComplete;
            webClient.OnError += LoadPlayer_OnError;
            webClient.Execute();
        }

        private void LoadPlayer_OnComplete(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.DebugFormat("Loading player: '{0}'", _playerId);
            var response = webClient.Result<ApiResponse>();
            if (response != null && response.User != null)
            {
                
                // The avatar URL is null when the user has no properties; the last two arguments
                // are always null and 0.
                _model.JoinPlayer(response.User.Id, response.User.DisplayName, response.User.Properties != null ? response.User.Properties.AvatarImageUrl : null, null, 0);
                Config.Instance.Log.DebugFormat("Player loaded. Id: '{0}'", _playerId);
            }
            else
            {
                Config.Instance.Log.WarnFormat("Player not found.  Id: '{0}'", _playerId);
            }

            // Follow-ups run in the order given; for example, an action passed here runs after
            // JoinPlayer whenever the user was found.
            foreach (var actionToPerform in _actions.Where(action => action != null))
                actionToPerform.Execute();

            _model.UpdateTurnControl(TurnActionSource.Unknown);
        }

        private void LoadPlayer_OnError(object sender, EventArgs e)
        {
            IWebClient webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to load player. Id: '{0}'", _playerId), webClient.Error);
        }

        private class ApiResponse
        {
            public UserInfo User { get; set; }
        }
    }
}
