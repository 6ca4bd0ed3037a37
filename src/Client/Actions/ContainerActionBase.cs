/*
 * Base for actions on a container: it holds the container, and Save sends the container's element
 * list plus any extra element states to the game party in one update, with no result handlers,
 * only in Game or DemoGame mode.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class ContainerActionBase
	{
		protected readonly ContainerBase _container;

		protected ContainerActionBase(ContainerBase container)
		{
			if (container == null)
				throw new ArgumentNullException("container");

			_container = container;
		}

		protected void Save(ElementPartyState[] states = null)
		{
			// && binds tighter than ||, so this exits when there is no model, no ContentId, or the
			// mode is neither Game nor DemoGame.
			if (_container.Model == null || _container.Model.ContentId == null || _container.Model.Mode != ModelMode.Game && _container.Model.Mode != ModelMode.DemoGame)
			{
				return;
			}
			var converter = Config.Instance.JsonConverter;

			// The container's own Elements entry always comes first; with two extra states, three
			// entries are sent.
			List<ElementPartyState> stateList = new List<ElementPartyState>(new ElementPartyState[] 
			{
				new ElementPartyState()
				{
					GameSetupElementId = _container.Id,
					Property = ElementProperty.Elements,
					Value = converter.From(_container.ContainerState.Elements)
				}
			});

			if (states != null && states.Length > 0)
			{
				stateList.AddRange(states);
			}

            _container.Model.ContentId.Value.UpdateGamePartyElements(stateList.ToArray(), null).Execute();

			Config.Instance.Log.Debug($"Saving container element(s). Container: '{_container.Id}', Total elements: '{_container.ContainerState.Elements.Length}'");
		}
	}
}
