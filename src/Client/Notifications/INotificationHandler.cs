/*
 * Handler for one NotificationCode: Handle receives the model, the player and the notification's
 * data dictionary.
 */
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    public interface INotificationHandler
    {
        NotificationCode Notification
        {
            get;
        }

        void Handle(Model model, Player player, IDictionary data);
    }
}
