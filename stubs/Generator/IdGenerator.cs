// Stand-in for the maker's framework, which cannot be had here: the id generator.
using System;

namespace Garretor.Generator
{
    /// <summary>
    /// Ids unique across all tables and growing with time: the current UTC ticks, or one more than
    /// the last id when the clock has not moved on.
    /// </summary>
    public static class IdGenerator
    {
        private static readonly object _lock = new object();
        private static long _lastId;

        public static long NextId()
        {
            lock (_lock)
            {
                _lastId = Math.Max(DateTime.UtcNow.Ticks, _lastId + 1);
                return _lastId;
            }
        }
    }
}
