/*
 * Takes a number of element ids off one end of a container's id list and puts those elements back
 * on the table at the container's position and rotation. The constructor fixes the count once.
 * Execute does nothing if the container refuses interaction or the count is zero. Otherwise it
 * rewrites the container's list, updates each popped element, passes the property changes to Save
 * and then sends a notification with the popped ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class PopElementsFromContainerAction : ContainerActionBase
	{
		private readonly int _total;

		/// <summary>
		/// Popping elements from container
		/// </summary>
		/// <param name="container">Container</param>
		/// <param name="total">Number of elements</param>
		public PopElementsFromContainerAction(ContainerBase container, int total)
			: base(container)
		{
			if (total <= 0)
				total = 1;
			// The count is kept between 1 and the list length at construction. For example, a
			// request of 5 on a 3-id container gives 3, and an empty container gives 0, so Execute
			// exits early.
			_total = Math.Min(total, _container.ContainerState.Elements.Length);
		}

		public int[] Popped { get; private set; }

		public void Execute()
		{
			if (!_container.AbleInteract())
				return;

			if (_total < 1)
				return;

			var elements = new List<int>(_container.ContainerState.Elements);

			// With BottomFace 0, reversing makes Take and RemoveRange work on the end of the list,
			// and the second reverse restores the order. For example, [1,2,3,4] with a count of 2
			// pops [4,3] and leaves [1,2]. Any other BottomFace pops from the front.
			if (_container.State.BottomFace == 0)
				elements.Reverse();

			var popped = elements.Take(_total).ToArray();
			elements.RemoveRange(0, _total);

			if (_container.State.BottomFace == 0)
				elements.Reverse();

			_container.ContainerState.Elements = elements.ToArray();

			var converter = Config.Instance.JsonConverter;
			var partyUpdates = new List<ElementPartyState>();

			foreach (var element in _container.Model.ElementsById(popped))
			{
				// The DeckId update below carries no Value, which matches the null set here.
				// Position and Rotation are sent in serialized form.
				element.State.DeckId = null;
				element.State.Position = _container.State.Position;
				element.State.Rotation = _container.State.Rotation;
				Config.Instance.Log.Debug(String.Format("Pop from container. As part of container '{0}' updating element '{1}' BottomFace with '{2}' value.", _container.Id, element.Id, _container.State.BottomFace));
				
				partyUpdates.AddRange(new[]
					{
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.DeckId },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Position, Value = converter.From(element.State.Position) },
						new ElementPartyState { GameSetupElementId = element.Id, Property = ElementProperty.Rotation, Value = converter.From(element.State.Rotation) },
					});
			}

			// Popped stays null when Execute returns early, so callers can tell that nothing was
			// taken.
			Popped = popped.ToArray();

			Save(partyUpdates.ToArray());
			PopFromContainerNotification.Instance.Notify(_container, popped.ToArray());
		}
	}
}
