using System;

using Ralvitra.Services.Model;

namespace Ralvitra.Services.Model
{
    /// <summary>
    /// A position, rotation or size as the web API and the saved states carry it.
    /// </summary>
    public class Vector3
    {
        /// <summary>
        /// Largest difference per component that IsMatch still counts as the same value.
        /// </summary>
        public const float DefaultThreshold = 0.001f;

        public Vector3()
        {
        }

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public bool IsMatch(Vector3 other)
        {
            return IsMatch(other, DefaultThreshold);
        }

        /// <summary>
        /// True when no component differs from the other vector's by more than the threshold.
        /// </summary>
        public bool IsMatch(Vector3 other, float threshold)
        {
            return other != null && Math.Abs(X - other.X) <= threshold && Math.Abs(Y - other.Y) <= threshold &&
                   Math.Abs(Z - other.Z) <= threshold;
        }
    }

    /// <summary>
    /// Rounds vector components before they are written into saved state, so small float noise does
    /// not change the stored text.
    /// </summary>
    public static class Vector2Extension
    {
        private static float OptimizeAccuracy(float source, int accuracy)
        {
            return (float) Math.Round(source, accuracy, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A null vector stays null. The accuracy is clamped to 0..15 because Math.Round throws
        /// outside that range. Example: 1.23456 with the default of 3 becomes 1.235, since
        /// midpoints round away from zero.
        /// </summary>
        public static Vector2 OptimizeAccuracy(this Vector2 source, int accuracy = 3)
        {
            if (source == null) return null;
            if (accuracy < 0) accuracy = 0;
            if (accuracy > 15) accuracy = 15;
            return new Vector2(OptimizeAccuracy(source.X, accuracy), OptimizeAccuracy(source.Y, accuracy));
        }
    }

    public static class Vector3Extension
    {
        private static float OptimizeAccuracy(float source, int accuracy)
        {
            return (float)Math.Round(source, accuracy, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Same rounding and clamping as the Vector2 version, applied to X, Y and Z.
        /// </summary>
        public static Vector3 OptimizeAccuracy(this Vector3 source, int accuracy = 3)
        {
            if (source == null) return null;
            if (accuracy < 0) accuracy = 0;
            if (accuracy > 15) accuracy = 15;
            return new Vector3(OptimizeAccuracy(source.X, accuracy), OptimizeAccuracy(source.Y, accuracy), OptimizeAccuracy(source.Z, accuracy));
        }
    }
}
