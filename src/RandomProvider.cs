/*
 * Gives each thread its own Random, created on first use and seeded from a shared counter that is
 * advanced atomically for each new thread.
 */
using System;
using System.Threading;

namespace Ralvitra
{
    public static class RandomProvider
    {
        private static int _seed = Environment.TickCount;

        [ThreadStatic]
        private static Random _random;

        public static Random GetThreadRandom()
        { 
            return _random ?? (_random = new Random(Interlocked.Increment(ref _seed))); 
        }
    }
}
