namespace Ralvitra.Services.Model
{
    public enum TurnbasedFirstPlayer
    {
        Unknown = 0, // None
        WhoStartedTurnbased = 1, // Who started turn-based game
        Random = 2, // Random player
        Host = 3, // Room owner
        SelectByHost = 4 // Selected by host
    }
}
