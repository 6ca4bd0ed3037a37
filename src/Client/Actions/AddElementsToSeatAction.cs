/*
 * Moves game elements into a seat's hand. It applies the change to the model's own seat, mirrors
 * each element's new seat to the server while a game or demo game is running, then queues hand
 * events, notifies the other players and flips the non-dice elements. Setup mode skips only the
 * server call, so the local steps run in every mode.
 */
using System;
using Ralvitra.Services.Model;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model.GameElements;
namespace Ralvitra.Client.Actions
{
    internal class AddElementsToSeatAction : IAction
    {
        private readonly Seat _currentSeat;
        private Element[] _elements;

        /// <summary>
        /// seat must not be null; elements may be null or empty, which makes Execute return without
        /// doing anything.
        /// </summary>
        public AddElementsToSeatAction(Seat seat, params Element[] elements)
        {
            if (seat == null) throw new ArgumentNullException("seat");

            _currentSeat = seat;
            _elements = elements;
        }

        public ActionType Type
        {
            get { return ActionType.AddElementsToSeat; }
        }

        public void Execute()
        {
            // Note: This action must be works in local mode!
            if (_elements == null || _elements.Length == 0)
                return;

            var model = _currentSeat.Model;
            if (model == null || model.CurrentPlayer == null)
                return;

            // The seat is looked up again by position number in the seat's own model, so the
            // change lands on the model's instance; no matching seat ends the action.
            var seat = model.Seats.FirstOrDefault(s => s.PositionNo == _currentSeat.PositionNo);
            if (seat == null)
                return;

            // The returned array replaces the requested elements for every later step; if it is
            // empty, no request, event or notification is sent.
            _elements = seat.AddElementsInternal(_elements);
            if (_elements.Length == 0)
                return;

            if ((model.Mode == ModelMode.Game || model.Mode == ModelMode.DemoGame) && 
                model.ContentId != null)
            {
                var converter = Config.Instance.JsonConverter;
                // One ElementPartyState per element, carrying the Seat property with the element's
                // new seat serialized by the configured JSON converter.
                var request =
                    _elements.Select(
                        element =>
                        new ElementPartyState
                        {
                            GameSetupElementId = element.Id,
                            Property = ElementProperty.Seat,
                            Value = converter.From(element.State.Seat)
                        }).ToArray();

                // Execute is called without callbacks, so the local steps below do not wait for
                // the server's answer.
                ApiExtension.UpdateGamePartyElements(model.ContentId.Value, request).Execute();
            }

            // Distinct keeps repeated ids out of the moved-to-hand event.
            var elementIds = _elements.Select(e => e.Id).Distinct().ToArray();

            #region Send events
            EventManager.Instance.Queue(new Model.Events.SeatHandUpdatedEvent(seat));

            // queue ElementsMovedToHandEvent
            var player = model.CurrentPlayer;
            // The hand event is credited to the current player, who was checked for null above.
            EventManager.Instance.Queue(new Model.Events.ElementsMovedToHandEvent(new System.Collections.Generic.KeyValuePair<Player, int[]>(player, elementIds)));

            #endregion

            // Notify
            Notifications.ElementsAddToSeatNotification.Instance.Notify(seat, _elements, player.Id);

            #region Flip dices
            // flip all elements, except dices
            model.FlipElements(_elements.Where(e => e.GetElementType() != GameElementType.Dice).ToArray());
            #endregion
        }
    }
}
