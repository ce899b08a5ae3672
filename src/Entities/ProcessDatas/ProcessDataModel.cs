/*
 * Row shape for listing process records: a row number, the record's fields, and a processing time
 * held as text that nothing here computes.
 */
using Garretor.Dispenser.Enums;
using System;

namespace Garretor.Dispenser.Entities.ProcessDatas
{
    public class ProcessDataModel
    {
        public int RowNum { get; set; }

        public string ProcessId { get; set; } = string.Empty;

        public string UnitId { get; set; } = string.Empty;

        public DateTime? ProcessStartTime { get; set; }

        public DateTime? ProcessEndTime { get; set; }

        public string ProcessingTime { get; set; } = string.Empty;

        public ProcessResultType? ProcessResult { get; set; }
    }
}
