/*
 * Result values OK and NG, and chart choices that add Both.
 */
namespace Garretor.Dispenser.Enums
{
    public enum ProcessResultType
    {
        OK,
        NG
    }

    public enum ProcessChartType
    {
        OK, NG, Both
    }
}
