namespace Garretor.Dispenser.Entities.DispConfigs
{
    /// <summary>
    /// The machine's settings, read at start from the DispConfig section.
    /// </summary>
    public class DispConfigEntity
    {
        public WorkEntity Work { get; set; } = new WorkEntity();
    }

    /// <summary>
    /// Shift settings. Gradation is the minute ("00" to "59") at which hourly output slices turn.
    /// </summary>
    public class WorkEntity
    {
        public string Gradation { get; set; } = "00";

        public WorkShiftEntity DayWork { get; set; } = new WorkShiftEntity();

        public WorkShiftEntity NightWork { get; set; } = new WorkShiftEntity();
    }

    /// <summary>
    /// A shift's start and end as "HH:mm".
    /// </summary>
    public class WorkShiftEntity
    {
        public string StartTime { get; set; } = string.Empty;

        public string EndTime { get; set; } = string.Empty;
    }
}
