/*
 * Two count shapes: a quantity and an OK count for one UnitId, and the same pair with no unit.
 */
namespace Garretor.Dispenser.Entities.ProcessReports
{
    public class ProcessUnitYieldEntity
    {
        public string UnitId { get; set; }

        public int Quantity { get; set; }

        public int ResultOK { get; set; }
    }

    public class ProcessYieldEntity
    {
        public int Quantity { get; set; }

        public int ResultOK { get; set; }
    }
}
