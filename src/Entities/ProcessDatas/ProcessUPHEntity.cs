/*
 * Holds OK and NG counts for one UPHGroup key, each starting at zero.
 */
using Garretor.Entities;

namespace Garretor.Dispenser.Entities.ProcessDatas
{
    public class ProcessUPHEntity : Entity
    {
        public long UPHGroup { get; set; } = 0;

        public int OKQuantity { get; set; } = 0;

        public int NGQuantity { get; set; } = 0;

    }
}
