/*
 * Byte codes identifying network notifications; each INotificationHandler reports through its
 * Notification property the one it handles.
 */
namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// No member is 0, so a default NotificationCode matches no name; values come in bands with
    /// gaps, leaving 45 to 49, 52, 62 to 64, 66 to 69, 72 to 79, 83 to 89, 91 to 94 and 97 to 98
    /// unassigned, and all values must stay within 0 to 255.
    /// </summary>
    public enum NotificationCode : byte
    {
        ElementMoved = 1,
        ElementSelected = 2,
        NetworkSoundsPlayed = 3,
        ElementDropped = 4,
        ElementFlipped = 5,
        ElementAdded = 6,
        ElementRemoved = 7,
        DiceLaunched = 8,
        ElementFaceChanged = 9,
        PlayerJoined = 10,
        ElementVisibilityChanged = 11,
        PlayerLeft = 12,
        PlayerPromoteToHost = 13,
        PlayerAcceptHost = 14,
        PlayerDeclineHost = 15,
        ElementPositionSynced = 16,
        PlayerEnterGame = 17,
        ElementsStartTransferedToTable = 18,
        CounterValueChanged = 19,
        SeatAdded = 20,
        SeatRemoved = 21,
        SeatsRefreshed = 22,
        TextStatusSet = 23,
        SeatLeft = 24,
        SeatJoined = 25,
        ElementsAddToSeat = 26,
        ElementsTransferedToSeat = 27,
        ElementsTransferedToTable = 28,
        TurnPassed = 29,
        DeckShuffled = 30,
        DeckPop = 31,
        DeckPush = 32,
        BagPop = 33,
        BagPush = 34,
        ContainerPop = 35,
        ContainerPush = 36,
        ContainerShuffled = 37,
        ElementLockChanged = 38,
        RestartGame = 39,
        GameStatusChanged = 40,
        RequestCreateDeck = 41,
        CreateDeck = 42,
        MasterCreateDeck = 43,
        StepSwitched = 44,

        /// <summary>
        /// Plural codes start at 50, beside the single-element codes such as ElementSelected 2 and
        /// ElementFlipped 5.
        /// </summary>
        ElementsSelected = 50,
        ElementsFlipped = 51,
        ElementsMoved = 53,
        ElementsDropped = 54,
        ElementsSynced = 55,
        ElementsSimulationChange = 56,
        ElementsControlChange = 57,
        HiddenAreaElementsTransfer = 58,
        ResetGame = 59,
        SetAfkStatus = 60,
        AbandonGame = 61,

        ChatMessageRecieved = 65,
        
        MasterChanged = 70,
        ElementAnimationStateChange = 71,
        SeatsPlayersChanged = 80,
        ElementDragRelease = 81,
        PlayersScoreChanged = 82,

        CursorMoved = 90,

        TableSynced = 95,
        TableSettingsSet = 96,

        Test = 99,

        /// <summary>
        /// Last, at 100, is the highest value declared.
        /// </summary>
        Last = 100
    }
}
