/*
 * Moves a player's cursor by storing the new position and rotation on it and then sending a
 * cursor-move notification for that player; there is no interaction check and no server request.
 */
using System;
using Ralvitra.Services.Model;
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class MoveCursorAction
    {
        private readonly Player _player;
        private readonly Vector3 _newPosition;
        private readonly Vector3 _newRotation;
        
        public MoveCursorAction(Player player, Vector3 newPosition, Vector3 newRotation)
        {
            if (player == null) throw new ArgumentNullException("player");
            _player = player;
            _newPosition = newPosition;
            _newRotation = newRotation;
        }

        public void Execute()
        {
            // Both values are set before notifying, so the player passed to the notification
            // already holds them.
            _player.Cursor.Position = _newPosition;
            _player.Cursor.Rotation = _newRotation;
            MoveCursorNotification.Instance.Notify(_player);
        }
    }
}
