using Garretor.Entities;
using System;

namespace Garretor.Dispenser.Entities
{
    /// <summary>
    /// A stored counter. ItemName_en is the key, ItemName the display label, and ItemDecimal the
    /// value as text in the ItemFormat given. RefreshTime is when the value was last written.
    /// </summary>
    public class DispNumEntity : Entity
    {
        public string ItemName { get; set; } = string.Empty;

        public string ItemName_en { get; set; } = string.Empty;

        public string ItemDecimal { get; set; } = string.Empty;

        public string ItemFormat { get; set; } = string.Empty;

        public DateTime RefreshTime { get; set; }
    }
}
