namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// One-byte keys for notification data; a key that ParameterCode holds under another name has
    /// its value, every other key is unique in its payload.
    /// </summary>
    public static class ParameterCodes
    {
        public const byte ElementId = ParameterCode.Element;
        public const byte ElementIds = 11;
        public const byte PlayerId = ParameterCode.Player;
        public const byte PlayerControlledId = ParameterCode.RequestingPlayer;
        public const byte Position = ParameterCode.Position;
        public const byte Rotation = ParameterCode.Rotation;
        public const byte Face = ParameterCode.BottomFace;
        public const byte TargetPos = 52;
        public const byte ToBack = 53;
        public const byte SeatColor = ParameterCode.Color;
        public const byte ElementAnimationState = 73;
        public const byte AfkStatus = 74;
        public const byte ModificationDate = ParameterCode.Timestamp;
    }
}
