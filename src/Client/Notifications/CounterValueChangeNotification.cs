/*
 * Synchronises counter values through MasterNotificationBase. Notify packs the element id, current
 * value and animation flag and hands them to NotifyMaster. Accepted messages arrive in
 * OnNotificationAccepted, which expects key 21 to hold the sender's id. That method applies the
 * value to the counter and queues CounterValueChangedEvent.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;

namespace Ralvitra.Client.Notifications
{
	class CounterValueChangeNotification : MasterNotificationBase
	{
		public static readonly CounterValueChangeNotification Instance = new CounterValueChangeNotification();

		private const byte FromPlayerParam = 21;

		private CounterValueChangeNotification() { }

		protected override void OnNotificationAccepted(Model model, Player player, IDictionary data)
		{
			if (model == null || player == null)
				return;

			if (data == null || data.Count == 0)
				return;

			var fromId = (int) data[FromPlayerParam];
			// Changes that originate from this player are skipped because the local counter
			// already holds that value.
			if (fromId == model.CurrentPlayer.Id)
				return;

			int id = (int)data[NotificationParams.ElementId];
			// Ids that are not counters, or are unknown, are ignored.
			var counter = model.ElementById(id) as Counter;
			if (counter == null)
				return;

			int value = (int) data[NotificationParams.CounterValue];
			// An unchanged value raises no event, so duplicate messages are harmless.
			if (counter.CounterState.CounterValue == value)
				return;

			// The TriggerEvent key carries the flag that says whether the change should be
			// animated.
			bool animated = (bool) data[NotificationParams.TriggerEvent];
			counter.CounterState.CounterValue = value;

			EventManager.Instance.Queue(new CounterValueChangedEvent(counter, player, animated));
		}

		public void Notify(Counter counter, bool animated)
		{
			if (counter == null)
				return;

			if (counter.Model != null && counter.Model.Connection != null)
			{
				var data = new Hashtable(2);
				data[NotificationParams.TriggerEvent] = animated;
				data[NotificationParams.ElementId] = counter.Id;
                data[NotificationParams.CounterValue] = counter.CounterState.CounterValue;

				NotifyMaster(counter.Model, data);
			}
		}

		public override NotificationCode Notification
		{
			get
			{
				return NotificationCode.CounterValueChanged;
			}
		}
	}
}
