/*
 * Adds elements to a container's id list, dropping ids already in the list and repeats in the
 * input. Each added element gets the container's id as DeckId plus its rotation and position. The
 * container's BottomFace decides whether new ids go at the end or the front. The property changes
 * go to Save, and a notification lists only the ids actually added.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class PushElementsToContainerAction : ContainerActionBase
	{
		private readonly Element[] _elements;

		public PushElementsToContainerAction(ContainerBase container, Element[] elements)
			: base(container)
		{
			_elements = elements;
		}

		public void Execute()
		{
			if (!_container.AbleInteract())
				return;
			
			if (_elements == null || _elements.Length == 0)
				return;
			
			// A null list is replaced with an empty one so that the copy and the Contains checks
			// below work.
			if (_container.ContainerState.Elements == null)
				_container.ContainerState.Elements = new int[0];

			var elements = new List<int>(_container.ContainerState.Elements);

			// For example, a container holding [1,2] given ids 2, 3, 3 adds only [3].
			List<int> pushedElements = _elements.Where(e => !elements.Contains(e.Id)).Select(e => e.Id).Distinct().ToList();
            
			// BottomFace 0 appends, so [1,2] becomes [1,2,3]; any other value prepends, giving
			// [3,1,2]. This matches the pop action, which takes from the end when BottomFace is 0,
			// so the last element pushed is the first popped.
			if (_container.State.BottomFace == 0)
				elements.AddRange(pushedElements);
			else
				elements.InsertRange(0, pushedElements);

			var converter = Config.Instance.JsonConverter;
			var partyUpdates = new List<ElementPartyState>();

			_container.ContainerState.Elements = elements.ToArray();
			
			// Only input elements whose id was newly added are moved and reported. Elements
			// already in the container are not touched.
			var elementsToAdd = _elements.Where(e => pushedElements.Contains(e.Id));
			foreach (var element in elementsToAdd)
			{
				element.State.DeckId = _container.Id;
				element.State.Rotation = _container.State.Rotation;
				element.State.Position = _container.State.Position;
				partyUpdates.AddRange(new[]
					{
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.DeckId, Value = converter.From(element.State.DeckId) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Position, Value = converter.From(element.State.Position) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Rotation, Value = converter.From(element.State.Rotation) },
					});
			}
			
			Save(partyUpdates.ToArray());
			PushToContainerNotification.Instance.Notify(_container, pushedElements.ToArray());
		}
	}
}
