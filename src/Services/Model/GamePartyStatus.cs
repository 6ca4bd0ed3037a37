namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Party statuses with ascending values; ReadyCheck at 12 falls between Awaiting and Playing.
    /// </summary>
    public enum GamePartyStatus : int
    {
        Unknown = 0,
        Awaiting = 10,
        ReadyCheck = 12,
        Playing = 15,
        Frozen = 20,
        Scoring = 25,
        Finished = 30,
        Archived = 40
    }
}
