/*
 * Execute turns physics simulation on or off for the given elements and notifies listeners with
 * the reliable flag. Save runs only when turning it on, and only in Game or DemoGame mode with a
 * content id; it sends each element's position, rotation and seat in one batched update. Turning
 * simulation off sends nothing. Execute checks the static Model.Instance, while Save reads mode
 * and id from the model given to the constructor.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class SimulateElementsAction
	{
		private readonly Element[] _elements;
		private readonly bool _doSimulation;
		private readonly Model _model;
		/// <summary>
		/// Only passed on to the notification.
		/// </summary>
		private bool _reliable;

	    public SimulateElementsAction(Model model, bool doSimulation, bool reliable, params Element[] elements)
		{
			if (model == null) throw new ArgumentNullException("model");
			if (elements == null) throw new ArgumentNullException("elements");

		    _model = model;
			// Null entries are dropped here, so later loops need no checks; an array of only nulls
			// makes Execute return early.
			_elements = Array.FindAll(elements, e => e != null);
		    _doSimulation = doSimulation;
	        _reliable = reliable;
		}

		public void Execute()
		{
			var model = Model.Instance;
			if (model == null || _elements.Length == 0) return;

		    foreach (var element in _elements)
		    {
		        element.State.SimulatePhysics = _doSimulation;
		    }

			Notify();

            if (_doSimulation) Save();
		}

		private void Notify()
		{
			SimulateElementsNotification.Instance.Notify(_elements, _doSimulation, _reliable);
		}

		private void Save()
		{
		    // Each element adds three states: position, rotation and seat. For
		    // example, 2 elements give 6 entries.
		    var count = _elements.Length;
            if ((_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame) && _model.ContentId.HasValue)
		    {
			    var converter = Config.Instance.JsonConverter;

				var states = new System.Collections.Generic.List<ElementPartyState>();
				for (var i = 0; i < count; i++)
			    {
			        var element = _elements[i];
					states.Add(new ElementPartyState()
					{
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.Position,
                        Value = converter.From(element.State.Position)
                    });
                    states.Add(new ElementPartyState()
                    {
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.Rotation,
                        Value = converter.From(element.State.Rotation)
			        });
                    states.Add(new ElementPartyState()
                    {
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.Seat,
                        Value = converter.From(element.State.Seat)
                    });
			    }

                // No completion or error handlers are attached, so the outcome of this update is
                // not observed.
                _model.ContentId.Value.UpdateGamePartyElements(states.ToArray()).Execute();
		    }
		}
	}
}
