/*
 * Tells others that the current player has entered a game: it sends a game-enter notification with
 * the player's id and, if the model is bound to content, sends a web request that posts a chat
 * notice with the player's display name.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class GameEnterAction : IAction
    {
        private readonly Model _model;

        public GameEnterAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
        }

        public ActionType Type
        {
            get { return ActionType.GameEnter; }
        }

        public void Execute()
        {
            // Only demo, demo-game and game modes go on; in any other mode the action silently
            // does nothing.
            if (_model.Mode != ModelMode.Demo
                && _model.Mode != ModelMode.DemoGame 
                && _model.Mode != ModelMode.Game)
            {
                return;
            }

            // A missing current player is logged as an error and stops the action before anything
            // is sent.
            if (_model.CurrentPlayer == null)
            {
                Config.Instance.Log.ErrorFormat("GameEnterAction: model or player not initialized. Model '{0}'", _model);
                return;
            }

            GameEnterNotification.Instance.Notify(_model.CurrentPlayer.Id, _model);

            if (_model.ContentId != null)
            {
                var webClient = _model.ContentId.Value.SendChatNotificationUserEntered(_model.CurrentPlayer.DisplayName);
                webClient.Execute();
            }
        }
    }
}
