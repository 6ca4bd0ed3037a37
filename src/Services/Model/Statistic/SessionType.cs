/*
 * Session kinds as bit flags: Portal 1 and Client 2 combine to 3.
 */
using System;

namespace Ralvitra.Services.Model.Statistic
{
    [Flags]
    public enum SessionType
    {
        Unknown = 0,

        Portal = 1,

        Client = 2
    }
}
