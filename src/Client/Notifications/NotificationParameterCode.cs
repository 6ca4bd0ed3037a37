namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// One-byte keys for notification data; a key that ParameterCode holds under another name has
    /// its value, every other key is unique.
    /// </summary>
    public enum NotificationParameterCode : byte
    {
        ElementId = ParameterCode.Element,
        ElementIds = 11,
        ElementSimulationDeltaTime = 12,
        PlayerId = ParameterCode.Player,
        RequesterId = ParameterCode.RequestingPlayer,
        IsMasterResponse = ParameterCode.ResolvedByMaster,
        IsAccepted = ParameterCode.AcceptedByMaster,
        UpdaterId = 24,
        CallerId = 26,
        ElementPosition = ParameterCode.Position,
        PlayerCursorPosition = 31,
        ElementRotation = ParameterCode.Rotation,
        ContainerBottomFace = ParameterCode.BottomFace,
        ElementsLockStates = ParameterCode.Locked,
        ElementsToPop = ParameterCode.DeckElements,
        SeatColor = ParameterCode.Color,
        SeatPositionNo = 86,
        SeatPlayerId = 87,
        SeatTurnTimer = 88,
        SeatStateModificationTime = ParameterCode.Timestamp,
        ServerTicks = 101,
        IsForced = 102,
        SoundAlias = 111
    }
}
