namespace Ralvitra.Client.Notifications
{
    /// <summary>
    /// One-byte keys for notification data; a key that ParameterCode holds under another name has
    /// its value, every other key is unique in its payload. None may be 20, which
    /// ChangeGameStatusNotification keeps for its sender.
    /// </summary>
    public static class NotificationParams
    {
        public const byte ElementId = ParameterCode.Element;
        public const byte ElementsIdList = 11;
        public const byte ControllerId = 12;
        public const byte TriggerEvent = 13;
        public const byte StepModified = 14;
        public const byte PlayerDisplayName = 15;
        public const byte ChatEntryType = 16;
        public const byte CounterValue = ParameterCode.Value;
        public const byte Position = ParameterCode.Position;
        public const byte Rotation = ParameterCode.Rotation;
        public const byte BottomFace = ParameterCode.BottomFace;
        public const byte DeckElements = ParameterCode.DeckElements;
        public const byte IsVisible = ParameterCode.Visibility;
        public const byte Color = ParameterCode.Color;
        public const byte ManifestId = ParameterCode.GameElementId;
        public const byte ElementType = ParameterCode.GameElementType;
        public const byte GameStatus = ParameterCode.Status;
        public const byte PartyModificationTime = ParameterCode.Timestamp;
        public const byte Text = ParameterCode.Text;
    }
}
