/*
 * Row shape with date and hour as text, capacity, OK and NG counts and a yield; nothing here
 * computes them.
 */
namespace Garretor.Dispenser.Entities.ProcessDatas
{
    public class ProcessUPHModel
    {
        public int RowNum { get; set; }

        public string Date { get; set; }

        public string Hour { get; set; }

        public int Capacity { get; set; }

        public int ResultOK { get; set; }

        public int ResultNG { get; set; }

        public double Yield { get; set; }
    }
}
