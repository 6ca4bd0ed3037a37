/*
 * Shares a seat's text status. Notify sends the status index, type and text, or only the Unknown
 * type to clear the status. Handle rebuilds the status on the sending player's seat and queues a
 * status event. On both sides the Unknown type marks the absence of a status.
 */
using System;
using System.Collections;

namespace Ralvitra.Client.Notifications
{
    internal class TextStatusSetNotification : INotificationHandler
    {
        public static readonly TextStatusSetNotification Instance = new TextStatusSetNotification();

        private TextStatusSetNotification()
        {
        }

        public void Handle(Model model, Player player, IDictionary data)
        {
            // The sender must have a seat, since the status is stored there.
            if (model == null || player == null || player.Seat == null)
                return;

            if (data == null || data.Count == 0)
                return;


            #region Read data
            Ralvitra.Services.Model.TextStatus status = null;
            var type = (Ralvitra.Services.Model.TextStatusType)data[ParameterCode.TextStatusType];
            // For Unknown, index and text are not read and status stays null, so the seat's status
            // is cleared.
            if (type != Ralvitra.Services.Model.TextStatusType.Unknown)
            {
                var idx = (int)data[ParameterCode.TextStatusIdx];

                var text = (string)data[ParameterCode.TextStatusText];

                status = new Ralvitra.Services.Model.TextStatus()
                            {
                                Idx = idx, Type = type, Text = text
                            };
            }
            #endregion

            // Replaces the seat's current status, including with null.
            player.Seat.UserTextStatus.Current = status;

            EventManager.Instance.Queue(new Model.Events.TextStatusSetEvent(player.Seat));
        }
        
        /// <summary>
        /// A null status is sent as the Unknown type without index or text, which the receiver
        /// reads as a cleared status.
        /// </summary>
        public void Notify(Seat seat, Ralvitra.Services.Model.TextStatus status)
        {
            // The seat also supplies the model and connection used for sending.
            if (seat == null)
                return;

            if (seat.Model != null && seat.Model.Connection != null)
            {
                var input = new Hashtable(4);

                if (status != null)
                {
                    input[ParameterCode.TextStatusIdx] = status.Idx;
                    input[ParameterCode.TextStatusType] = status.Type;
                    input[ParameterCode.TextStatusText] = status.Text;
                }
                else
                {
                    input[ParameterCode.TextStatusType] = Ralvitra.Services.Model.TextStatusType.Unknown;
                }

                seat.Model.Connection.Notify((byte)Notification, input, true, false);
            }
        }
        
        public NotificationCode Notification
        {
            get { return NotificationCode.TextStatusSet; }
        }
    }
}
