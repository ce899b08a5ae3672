/*
 * Holds one process record: two id strings that start empty, plus start time, end time and result,
 * which stay null until set. The seven numbered subclasses have empty bodies and use these
 * properties as they stand.
 */
using Garretor.Dispenser.Enums;
using Garretor.Entities;
using System;

namespace Garretor.Dispenser.Entities.ProcessDatas
{
    public class ProcessDataEntity1 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity2 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity3 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity4 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity5 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity6 : ProcessDataEntity
    {

    }
    public class ProcessDataEntity7 : ProcessDataEntity
    {

    }


    public class ProcessDataEntity : Entity
    {
        public string ProcessId { get; set; } = string.Empty;

        public string UnitId { get; set; } = string.Empty;

        public DateTime? ProcessStartTime { get; set; }

        public DateTime? ProcessEndTime { get; set; }

        /// <summary>
        /// Null until a result is set; otherwise OK or NG.
        /// </summary>
        public ProcessResultType? ProcessResult { get; set; }
    }
}
