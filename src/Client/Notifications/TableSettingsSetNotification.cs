/*
 * Receives table settings from other players. Handle reads a JSON string under the table-settings
 * key and deserializes it. If the model has a setup, the setup's settings are replaced and a
 * settings event is queued. The class has no sending method.
 */
using System;
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    internal class TableSettingsSetNotification : INotificationHandler
    {
        public static readonly TableSettingsSetNotification Instance = new TableSettingsSetNotification();

        private TableSettingsSetNotification()
        {
        }

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || data == null || !data.Contains(ParameterCode.TableSettings))
                return;

            // The as cast yields null for a non-string value, which ends handling just as an empty
            // string does.
            var settingsData = data[ParameterCode.TableSettings] as string;
            if (string.IsNullOrEmpty(settingsData))
                return;

            var settings = Config.Instance.JsonConverter.To<Ralvitra.Services.Model.GameTableSettings>(settingsData);

            // A null deserialization result or a missing setup leaves the settings unchanged and
            // queues nothing.
            if (model.Setup != null && settings != null)
            {
                model.Setup.TableSettings = settings;

                EventManager.Instance.Queue(new Model.Events.TableSettingsSetEvent(model));
            }
        }

        public NotificationCode Notification
        {
            get { return NotificationCode.TableSettingsSet; }
        }
    }
}
