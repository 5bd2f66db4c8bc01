// Part of the stand-in for the absent Velletra.Base library.
using System;

namespace Velletra.Base.Core
{
    /// <summary>
    /// The current time. The stand-in caches nothing: each read is DateTime.UtcNow.
    /// </summary>
    public static class DateTimeCache
    {
        public static DateTime UtcNow => DateTime.UtcNow;
    }
}
