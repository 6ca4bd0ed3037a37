/*
 * Draws a random set of elements out of a container, optionally limited to certain element types.
 * Execute shuffles the eligible ids, takes the first ones and removes them from the container's
 * element list. It places each drawn element at the container's position and rotation with no
 * deck, then saves those changes. The drawn ids are reported through Taken and a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
    internal class TakeRandomElementsFromContainerAction : ContainerActionBase
    {
        private readonly int _total;
        private readonly GameElementType[] _filter;

        /// <summary>
        /// Set only by a draw that completes; an early return leaves it at its earlier value, which
        /// is null on a new action.
        /// </summary>
        public int[] Taken { get; private set; }

        public TakeRandomElementsFromContainerAction(ContainerBase container, int total, GameElementType[] filter)
            : base(container)
        {
            _total = total;
            _filter = filter;
        }

        public TakeRandomElementsFromContainerAction(ContainerBase container, int total)
            : base(container)
        {
            _total = total;
        }

        /// <summary>
        /// With no filter every id passes; otherwise an id passes when its element resolves and has
        /// one of the listed types.
        /// </summary>
        private bool PassFilter(int elementId)
        {
            if (_filter == null) return true;
            foreach (var type in _filter)
            {
                var element = _container.Model.ElementById(elementId);
                if (element != null && element.Manifest.ElementType == type)
                    return true;
            }
            return false;
        }

        public void Execute()
        {
            var elements = _container.ContainerState.Elements.ToList();
            var elementsEligible = _container.ContainerState.Elements.Where(PassFilter).ToArray();
            var total = _total;
            
            if (!_container.AbleInteract()) return;

            // Clamps the draw to what is eligible, so asking for 5 from 3 matching elements takes
            // 3; a total of zero or less stops before any change.
            if (total > elementsEligible.Length) total = elementsEligible.Length;
            if (!(total > 0)) return;

            var list = elementsEligible.ToList();
            var random = new Random();
            // Ordering by a fresh random key per item shuffles the list, so taking from the front
            // gives a random pick.
            list = list.OrderBy(c => random.Next()).ToList();

            var taken = new List<int>();
            foreach (var _ in Enumerable.Range(0, total))
            {
                var elementId = list[0];
                list.RemoveAt(0);
                taken.Add(elementId);
            }

            foreach (var elementId in taken)
            {
                // Removes one occurrence of each drawn id from the full list, keeping the
                // container's elements that did not pass the filter.
                if (elements.Contains(elementId))
                    elements.Remove(elementId);
            }
            _container.ContainerState.Elements = elements.ToArray();

            var jsonConverter = Config.Instance.JsonConverter;
            var elementPartyStates = new List<ElementPartyState>();
            var takenElements = new List<int>();
            foreach (var element in _container.Model.ElementsById(taken.ToArray()))
            {
                takenElements.Add(element.Id);
                element.State.DeckId = null;
                element.State.Position = _container.State.Position;
                element.State.Rotation = _container.State.Rotation;
                Config.Instance.Log.Debug($"Take from container. As part of container '{_container.Id}' updating element '{element.Id}' BottomFace with '{_container.State.BottomFace}' value.");

                elementPartyStates.AddRange(new[]
                {
                    new ElementPartyState
                    {
                        // This record leaves Value unset, in line with DeckId being cleared above.
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.DeckId,
                    },
                    new ElementPartyState
                    {
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.Position,
                        Value = jsonConverter.From(element.State.Position),
                    },
                    new ElementPartyState
                    {
                        GameSetupElementId = element.Id,
                        Property = ElementProperty.Rotation,
                        Value = jsonConverter.From(element.State.Rotation),
                    }
                });
            }

            // Built from the elements the model resolved, so it lists the ids that ElementsById
            // returned rather than the raw draw.
            Taken = takenElements.ToArray();
            Save(elementPartyStates.ToArray());
            Notifications.PopFromContainerNotification.Instance.Notify(_container, Taken);
        }
    }
}
