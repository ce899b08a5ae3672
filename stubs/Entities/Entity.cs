// Stand-in for the maker's framework, which cannot be had here: the base of every stored entity.
using System;

namespace Garretor.Entities
{
    /// <summary>
    /// Base of every stored entity. The repository fills Id, and CreationTime when it is null.
    /// </summary>
    public abstract class Entity
    {
        public long Id { get; set; }

        public DateTime? CreationTime { get; set; }
    }
}
