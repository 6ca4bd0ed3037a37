/*
 * Manages the text status shown for one seat: the current status, statuses from the setup, three
 * fixed system statuses and the user's custom history. Init copies the setup statuses from the
 * model and must run before they are available. Every change goes through Set, which executes a
 * SetTextStatusAction. Set remembers the last non-AFK status so that SetLastStatus can restore it
 * after AFK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class UserTextStatus : IDisposable
    {
        public const string SystemStatusIdPrefix = "text_status_system_";
        public const string SetStatusId = "text_status_set";
        public const string SetCustomStatusId = "text_status_custom";
        public const string ShowAllStatusId = "text_status_all";

        protected internal TextStatus PreviousStatus; 
         
        protected internal Model Model { get; set; }
        protected internal Seat Seat { get; set; }
        protected internal string[] UserHistory { get; set; }
        protected internal string[] SetupStatuses { get; set; }

        public bool HasStatus
        {
            get { return Current != null && Current.Type != TextStatusType.Unknown; }
        }

        public TextStatus Current { get; internal set; }

        /// <summary>
        /// The three ids combine the prefix with 1, 2 and 3; entry i gets Idx i.
        /// </summary>
        protected string[] SystemStatuses = new[] { SystemStatusIdPrefix + "1", SystemStatusIdPrefix + "2", SystemStatusIdPrefix + "3" };

        internal UserTextStatus(Model model, Seat seat)
        {
            Model = model;
            Seat = seat;
        }

        public void Dispose()
        {
            Seat = null;
            Model = null;
        }

        public void Init(TextStatus currentStatus, string[] userHistory)
        { 
            Current = null;
            // A status of type Unknown is stored as no status.
            if (currentStatus != null && currentStatus.Type != TextStatusType.Unknown)
                Current = currentStatus;
            
            UserHistory = userHistory;
            SetupStatuses = Model.Setup.SetupStatuses;
        }

        public string GetSetupStatus(int idx = -1)
        {
            // A negative idx means the current status's index. For example, with current Idx 2 the
            // call returns the third setup string; an out-of-range index gives null.
            if (idx < 0 && HasStatus)
                idx = Current.Idx;

            if (SetupStatuses != null && idx >= 0 && idx < Model.Setup.SetupStatuses.Length)
                return Model.Setup.SetupStatuses[idx];

            return null;
        }

        public TextStatus[] GetSetupStatuses()
        {
            var statuses = new List<TextStatus>();

            if (SetupStatuses != null)
            {
                for (var cnt = 0; cnt < SetupStatuses.Length; cnt++)
                {
                    var str = SetupStatuses[cnt];

                    statuses.Add(new TextStatus
                    {
                        Type = TextStatusType.Setup,
                        Idx = cnt,
                        Text = str
                    });
                }
            }

            return statuses.ToArray();
        }

        public string GetSystemStatus(int idx = -1)
        {
            // Returns an id rather than text; index 0 gives the prefix followed by 1.
            if (idx < 0 && HasStatus)
                idx = Current.Idx;

            if (idx >= 0)
                return SystemStatusIdPrefix + (idx + 1);

            return null;
        }

        public TextStatus[] GetSystemStatuses()
        {
            var statuses = new List<TextStatus>();

            for (var cnt = 0; cnt < SystemStatuses.Length; cnt++)
            {
                var str = SystemStatuses[cnt];

                statuses.Add(new TextStatus
                {
                    Type = TextStatusType.System,
                    Idx = cnt,
                    Text = str
                });
            }

            return statuses.ToArray();
        }

        public void SetAfkStatus()
        {
            var statuses = GetSystemStatuses();

            if (statuses == null)
                return;

            // Uses the system entry whose Idx equals SystemStatus.AFK; if there is none, nothing
            // is set.
            var afkStatus = statuses.FirstOrDefault(e => e.Idx == (int)SystemStatus.AFK);

            if (afkStatus == null)
                return;

            Set(afkStatus);
        }

        public void SetLastStatus()
        {
            var curStatus = Current;

            if (curStatus == null)
                return;

            // Acts only when leaving AFK. It restores PreviousStatus, which Set never fills with
            // the AFK status.
            if (curStatus.Type != TextStatusType.System || curStatus.Idx != (int)SystemStatus.AFK)
                return;

            Set(PreviousStatus);
        }

        public TextStatus[] GetCustomStatuses()
        {
            // Empty history entries are skipped but keep their history index as Idx, so the
            // indices can have gaps.
            if (UserHistory == null)
                return null;

            var statusesLen = UserHistory.Length;
            var statuses = new List<TextStatus>();

            for (var cnt = 0; cnt < statusesLen; cnt++)
            {
                var str = UserHistory[cnt];

                if (!string.IsNullOrEmpty(str))
                    statuses.Add(new TextStatus
                    {
                        Type = TextStatusType.User,
                        Idx = cnt,
                        Text = str
                    });
            }

            return statuses.ToArray();
        }

        public void SetCustom(string status)
        {
            var newStatus = new TextStatus
            {
                Type = TextStatusType.User,
                Idx = -1,
                Text = status
            };

            Set(newStatus);
        }

        public void SetSystem(SystemStatus systemStatus)
        {
            TextStatus[] systemStatuses = GetSystemStatuses();
            // An enum value with no matching entry passes null to Set, which then leaves
            // PreviousStatus alone but still executes the action.
            TextStatus status = systemStatuses.FirstOrDefault(s => s.Idx == (int) systemStatus);
            Set(status);
        }

        public void Set(TextStatus status)
        {
            if (status != null && ( status.Type != TextStatusType.System || status.Idx != (int)SystemStatus.AFK )) //save status prev for AFK
                PreviousStatus = status;
            new SetTextStatusAction(Seat, status).Execute();
        }

        public void SetUserHistory(string[] history)
        {
            UserHistory = history;
        }

    }
}
