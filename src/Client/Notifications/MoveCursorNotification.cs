/*
 * Syncs a player's cursor position and rotation. Notify raises CursorMovedEvent locally, then
 * sends position and rotation as one six-float array, but only while the connection is Joined.
 * Handle on a receiver sets the sending player's cursor position from the first three floats and
 * the rotation from the next three when present. It then queues CursorMovedEvent.
 */
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    class MoveCursorNotification : INotificationHandler
    {
        MoveCursorNotification()
        { }

        #region INotificationHandler Members

        public void Handle(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            var position = (float[])data[(byte)NotificationParameterCode.PlayerCursorPosition];
            // Fewer than three floats leaves the cursor unchanged and queues nothing, and three to
            // five floats update only the position. For example, {1,2,3} sets Position to (1,2,3)
            // and keeps the old Rotation.
            if (position != null && position.Length >= 3)
            {
                player.Cursor.Position = new Vector3(position[0], position[1], position[2]);
                if (position.Length >= 6)
                    player.Cursor.Rotation = new Vector3(position[3], position[4], position[5]);
                EventManager.Instance.Queue(new CursorMovedEvent(player));
            }
        }

        public void Notify(Player player)
        {
            if (player == null)
                return;

            // The local event fires even when there is no model or connection.
            EventManager.Instance.Raise(new CursorMovedEvent(player));

            if (player.Model != null && player.Model.Connection != null)
            {
                // Position and rotation are packed together, so receivers split the array at index
                // 3.
                var pos = player.Cursor.Position;
                var rot = player.Cursor.Rotation;

                var parameters = new Hashtable(4);
                parameters[(byte)NotificationParameterCode.PlayerCursorPosition] = new[] { pos.X, pos.Y, pos.Z,
                    rot.X, rot.Y, rot.Z};                        
              
                // Cursor updates are dropped while the connection is in any state other than
                // Joined.
                if (player.Model.Connection != null && player.Model.Connection.State == ConnectionState.Joined)
                    player.Model.Connection.Notify((byte)Notification, parameters, false);
            }
        }

        /// <summary>
        /// Notification code
        /// </summary>
        public NotificationCode Notification
        {
            get
            {
                return NotificationCode.CursorMoved;
            }
        }

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly MoveCursorNotification Instance = new MoveCursorNotification();
        #endregion
    }
}
