/*
 * Releases everything a player holds: it clears control of each element the player controls,
 * notifies that control passed to nobody, and deselects the player's selected elements through
 * DeselectElementsAction. Afterwards the released elements are passed to the physics simulation.
 * It acts only in Game or DemoGame mode, with a content id and a player attached to a model.
 */
using System.Linq;
using Ralvitra.Services.Model;
using Ralvitra.Client.Notifications;

namespace Ralvitra.Client.Actions
{
	internal class ReleaseElementsByPlayerAction
	{
		private readonly Player _player;
		private readonly Model _model;
		public ReleaseElementsByPlayerAction(Model model, Player player)
		{
			_model = model;
			_player = player;

		}

		public void Execute()
		{
			if ((_model.Mode != ModelMode.Game && _model.Mode != ModelMode.DemoGame) || _model.ContentId == null)
				return;
			
			if (_player == null || _player.Model == null)
				return;
			Config.Instance.Log.DebugFormat("ReleaseElementsByPlayerAction. Player '{0}' ({1}).", _player.DisplayName, _player.UniqueId());

			var controlled = _model.Elements.Where(e => e.ControlledBy == _player.Id).ToArray();
			// Every element the player held is released, whoever that player is.
			foreach (var element in controlled)
				element.ControlledBy = null;
			// A null new controller means these elements now have no controller. The notification
			// still fires when the array is empty.
			ControlChangedNotification.Instance.Notify(controlled, null);

			var selected = _model.Elements.Where(e => e.SelectedBy == _player.Id).ToArray();
			new DeselectElementsAction(selected).Execute();
			// Only the elements that were controlled are simulated, not the ones that were merely
			// selected.
			_model.SimulatePhysics(controlled);
		}
	}
}
