using System;

namespace Ralvitra
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Splits the array to chunks.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arrayIn">The array</param>
        /// <param name="length">The max length of chunk</param>
        /// <returns></returns>
        public static T[][] Split<T>(this T[] arrayIn, int length = 300)
        {
            // An input no longer than the chunk size comes back as the same array instance, not a
            // copy; a null input throws and a length of zero or less is not checked.
            if (arrayIn.Length <= length) return new[] { arrayIn };

            // Example: 700 items with length 300 give 3 chunks of 300, 300 and 100; 600 items give
            // exactly 2 chunks of 300.
            bool even = (arrayIn.Length % length == 0);
            int totalLength = (arrayIn.Length / length);
            if (!even) totalLength++;

            var output = new T[totalLength][];

            for (int i = 0; i < totalLength; ++i)
            {
                int chunkLength = length;
                // Only the last chunk of an uneven split is shorter, holding the remainder.
                if ((!even) && i == totalLength - 1)
                    chunkLength = arrayIn.Length % length;

                output[i] = new T[chunkLength];
                Array.Copy(arrayIn, i * length, output[i], 0, chunkLength);
            }
            return output;
        }

        /// <summary>
        /// Shuffles array
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="array">Array to shuffle</param>
        public static T[] Shuffle<T>(this T[] array)
        {
            // Null comes back as null; otherwise the array is shuffled in place and the same
            // instance is returned.
            if (array == null) return null;
            // Each thread has its own generator, so concurrent shuffles never share a Random
            // instance.
            var rnd = RandomProvider.GetThreadRandom();
            var n = array.Length;
            for (int i = 0; i < n; i++)
            {
                // NextDouble returns a random number between 0 and 1.
                var r = i + (int)(rnd.NextDouble() * (n - i));
                var t = array[r];
                array[r] = array[i];
                array[i] = t;
            }
            return array;
        }

        /// <summary>
        /// Helper methods to check if two arrays are equal
        /// NOTE: It's pretty naive because it assumes T to be comparable!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a1">First array</param>
        /// <param name="a2">Second array</param>
        /// <returns></returns>
        public static bool ArraysEqual<T>(this T[] a1, T[] a2) where T : IComparable
        {
            if (ReferenceEquals(a1, a2))
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            // Elements are compared through CompareTo, so a null element in a1 throws rather than
            // comparing unequal.
            for (int i = a1.Length - 1; i >= 0; i--)
            {
                if (a1[i].CompareTo(a2[i]) != 0)
                    return false;
            }

            return true;
        }
    }
}
