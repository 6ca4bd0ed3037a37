/*
 * Asks the server to move the turn-based game to a given step and, once the server answers,
 * broadcasts the switch. Execute sends nothing in three cases: the model has no content id or turn
 * state, the step is already current, or the current player is neither host nor allowed by the
 * table settings to manage turns. The reply only decides whether the notification is sent or a
 * warning is logged.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class SwitchStepAction : IAction
    {
        private readonly Model _model;
        private readonly int _stepIdx;
        /// <summary>
        /// Passed unchanged to the step-switch notification.
        /// </summary>
        private readonly bool _modified;
        public SwitchStepAction(Model model, int stepIdx, bool modified = false)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
            _stepIdx = stepIdx;
            _modified = modified;
        }

        public ActionType Type
        {
            get { return ActionType.PassTurn; }
        }

        public void Execute()
        {
            if (_model == null || !_model.ContentId.HasValue) return;
            if (_model.TurnControl == null || _model.TurnControl.State == null) return;
            // Skips the request when the step is already current, for example stepIdx 2 while
            // CurrentStepIdx is 2.
            if (_model.TurnControl.State.CurrentStepIdx == _stepIdx) return;
            if (_model.CurrentPlayer.Host || (_model.Setup.TableSettings != null && _model.Setup.TableSettings.AllowManageTurnbased))
            {
                Config.Instance.Log.DebugFormat("Execute SwitchStepAction");
                var webClient = ApiExtension.TurnbasedSetStep(_model.ContentId.Value, _stepIdx);
                webClient.OnComplete += SwitchStep_OnComplete;
                webClient.OnError += SwitchStep_OnError;
                webClient.Execute();
            }
        }

        private void SwitchStep_OnError(object sender, EventArgs e)
        {
            var webClient = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to set turn step for turnbased. StepId: '{0}'.", _stepIdx), webClient.Error);
        }

        private void SwitchStep_OnComplete(object sender, EventArgs e)
        {
            var webClient = (IWebClient)sender;
            var response = webClient.Result<ApiResponse>();
            if (response != null)
            {
                if (_model.TurnControl != null && _model.TurnControl.State != null)
                {
                    // The notification carries only the requested step index, built locally, not
                    // any field of the server's response.
                    SwitchStepNotification.Instance.Notify(_model, new TurnbasedStateInfo { CurrentStepIdx = _stepIdx }, _modified);
                }
            }
            else
            {
                Config.Instance.Log.WarnFormat("Empty response for set turn step for turnbased. Step id: '{0}'.", _stepIdx);
            }
        }

        private class ApiResponse
        {
            public DateTime ModificationTimeUtc { get; set; }
        }
    }
}
