/*
 * A seat at a running table: the setup seat plus an optional player id, cameras, current and past
 * text statuses, total turn time and ready-check status.
 */
using Ralvitra.Services.Model;

namespace Ralvitra.Services.Model
{
    public class GameTableSeat : GameSetupSeat
    {
        public int? PlayerId { get; set; }
        public CameraSettings[] Cameras { get; set; }
        public TextStatus CurrentTextStatus { get; set; }
        public string[] HistoryTextStatuses { get; set; }
        public long TurnTimeTotal { get; set; }
        public SeatReadyCheckStatus ReadyCheckStatus { get; set; }
    }
}
