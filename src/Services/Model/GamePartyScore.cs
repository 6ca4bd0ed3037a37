/*
 * Holds one user's result in a party; a new instance has score and place 0 and seat Unknown.
 */
namespace Ralvitra.Services.Model
{
    public class GamePartyScore
    {
        public GamePartyScore()
        {
            Score = 0;
            Place = 0;
            Seat = SeatColor.Unknown;
        }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public int Score { get; set; }

        public int Place { get; set; }

        public SeatColor Seat { get; set; }
    }
}
