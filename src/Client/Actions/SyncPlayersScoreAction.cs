/*
 * Broadcasts player scores only under three conditions: the model has a setup, it runs in Game,
 * DemoGame or Demo mode, and the game finishes by victory points, victory and defeat, or
 * cooperation. Any other combination does nothing.
 */
using System;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class SyncPlayersScoreAction
    {
        private readonly Model _model;

        public SyncPlayersScoreAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
        }

        public void Execute()
        {
            if (_model.Setup == null)
                return;
            if (_model.Mode == Services.Model.ModelMode.Game || _model.Mode == Services.Model.ModelMode.DemoGame || _model.Mode == Services.Model.ModelMode.Demo)
            {
                // Any other finish mode matches no case, so no notification is sent.
                switch (_model.Setup.FinishMode)
                {
                    case GameFinishMode.VictoryPoints:
                    case GameFinishMode.VictoryAndDefeat:
                    case GameFinishMode.Cooperative:
                        SyncPlayersScoreNotification.Instance.Notify(_model);
                        break;
                }
            }
        }
    }
}
