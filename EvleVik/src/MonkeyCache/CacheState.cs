/*
 * Cache entry states as bit flags. Expired and Active are separate bits, so Expired | Active gives
 * 3, and None (0) means neither.
 */
using System;

namespace EvleVik.MonkeyCache
{
    [Flags]
    public enum CacheState
    {
        None = 0,
        Expired = 1,
        Active = 2
    }
}
