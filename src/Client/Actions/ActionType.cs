/*
 * Names every kind of action the client can carry out, for IAction.Type to report.
 */
namespace Ralvitra.Client.Actions
{
    /// <summary>
    /// Backed by int, with values 0 through 49 assigned in declaration order, without gaps, each
    /// used once.
    /// </summary>
    public enum ActionType : int
    {
        /// <summary>
        /// Undefined is 0, so a default or uninitialized ActionType reads as Undefined rather than
        /// as a real action.
        /// </summary>
        Undefined = 0,
        LeaveSeat = 1,
        Exit = 2,
        Help = 3,
        LearnMore = 4,
        StartGame = 5,
        RestartGame = 6,
        PauseGame = 7,
        ResumeGame = 8,
        CloseGame = 9,
        SaveSetup = 10,
        ShowSettingsDialog = 11,
        SaveAndPublishSetup = 12,
        FinishGame = 13,
        ConfirmFinishGame = 14,
        ResetGame = 15,
        AbandonGame = 16,
        JoinSeat = 17,
        PromoteToHost = 18,
        SeatTransferElements = 19,
        TableTransferElements = 20,
        TableStartTransferElements = 21,
        AddElementsToSeat = 22,
        RequestSeatCameraUpdate = 23,
        RequestSeatColorChange = 24,
        ChangeSeatColor = 25,
        UpdateSeatCameraSettings = 26,
        GoToSeatDefaultCamera = 27,
        RemoveSeat = 28,
        AddSeat = 29,
        ShuffleSeats = 30,
        ShufflePlayers = 31,
        SetAfkStatus = 32,
        HiddenAreaElementsTransfer = 33,
        SavePlayerCameras = 34,
        SendChatMessage = 35,
        LoadChatLog = 36,
        AddFriend = 37,
        RemoveFriend = 38,
        LoadPlayer = 39,
        LoadPlayers = 40,
        QueueEvent = 41,
        GameEnter = 42,
        LoadElement = 43,
        LoadSetup = 44,
        LoadTable = 45,
        SetTextStatus = 46,
        PassTurn = 47,
        ShowRules = 48,
        GoToMenu = 49
    }
}
