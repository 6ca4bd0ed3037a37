/*
 * Byte constants naming notification parameters, spread from 10 to 200.
 */
namespace Ralvitra.Client.Notifications
{
    public static class ParameterCode
    {
        /// <summary>
        /// Single-item keys sit between 10 and 110, spaced in steps of up to ten, with Text at 110.
        /// </summary>
        public const byte Element = 10;
        public const byte Player = 20;
        public const byte RequestingPlayer = 21;
        public const byte ResolvedByMaster = 22;
        public const byte AcceptedByMaster = 23;
        public const byte Value = 25;
        public const byte Position = 30;
        public const byte Rotation = 40;
        public const byte BottomFace = 50;
        public const byte Locked = 51;
        public const byte DeckElements = 60;
        public const byte Visibility = 65;
        public const byte Color = 67;
        public const byte Login = 68;
        public const byte CustomFlag = 69;
        public const byte GameElementId = 70;
        public const byte GameElementType = 71;
        public const byte CustomSounds = 72;
        public const byte GameTableId = 80;
        public const byte Seats = 85;
        public const byte Status = 90;
        public const byte Id = 91;
        public const byte Type = 92;
        public const byte Timestamp = 100;

        public const byte Text = 110;

        /// <summary>
        /// CustomString, at 200, is the highest code.
        /// </summary>
        public const byte CustomString = 200;

        /// <summary>
        /// ElementId and PlayerExternalId alias Element (10) and Player (20): they have the same
        /// byte, so a value stored under one name is read under the other.
        /// </summary>
        public const byte ElementId = Element;
        public const byte PlayerExternalId = Player;
        /// <summary>
        /// From 120 to 133 the codes are consecutive, each used once.
        /// </summary>
        public const byte ElementIds = 120;
        public const byte ElementPositionData = 121;
        public const byte ElementRotationData = 122;
        public const byte ElementBottomFaceData = 123;
        public const byte OpposedFlags = 124;
        public const byte ReferencedStateIds = 125;
        public const byte Simulated = 126;
        public const byte StepNumber = 127;
        public const byte IsModified = 128;
        public const byte PlayerScores = 129;
        public const byte TableSettings = 130;
        public const byte TextStatusType = 131;
        public const byte TextStatusIdx = 132;
        public const byte TextStatusText = 133;
    }
}
