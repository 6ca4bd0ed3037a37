using System.Linq;
using System;

namespace Ralvitra.Services.Model
{
    public static class SeatColorExtension
    {
        /// <summary>
        /// Highest declared colour. NextFreeColor compares the count of busy colours with its
        /// numeric value, so the check only matches the number of real colours while they are
        /// numbered 1..N and Unknown sits at 0.
        /// </summary>
        public static readonly SeatColor LastColor = Enum.GetValues(typeof(SeatColor)).Cast<SeatColor>().Max();
        public static readonly SeatColor[] AvailableColors = Enum.GetValues(typeof(SeatColor)).Cast<SeatColor>().Where(x => x != SeatColor.Unknown).ToArray();

        /// <summary>
        /// Returns the first colour in declaration order that is not busy. A null list counts as
        /// empty, and Unknown and duplicates are removed so that neither counts as a busy colour. When
        /// every colour is taken it returns Unknown.
        /// </summary>
        public static SeatColor NextFreeColor(SeatColor[] busyColors)
        {
            if (busyColors == null)
                busyColors = new SeatColor[] { };

            busyColors = busyColors.Where(x => x != SeatColor.Unknown).Distinct().ToArray();

            if (busyColors.Length == (int)LastColor)
                return SeatColor.Unknown;

            // FirstOrDefault yields the enum's default value when nothing is left.
            return AvailableColors.Except(busyColors).FirstOrDefault();
        }
    }
}
