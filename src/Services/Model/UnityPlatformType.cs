/*
 * Unity platforms a build targets, numbered one to five, with Undefined at zero.
 */
using System;

namespace Ralvitra.Services.Model
{
    [Flags]
    public enum UnityPlatformType
    {
        Undefined = 0,
        WebPlayer = 1,
        WebGl = 2,
        Standalone = 3,
        Android = 4,
        iOS = 5
    }
}
