namespace Garretor.Dispenser.Enums
{
    /// <summary>
    /// Values start at 1, so default(ReportSegmentType) is 0 and matches no member.
    /// </summary>
    public enum ReportSegmentType : ushort
    {
        /// <summary>
        /// 小時
        /// </summary>
        Hour = 1,

        /// <summary>
        /// 天
        /// </summary>
        Day = 2,

        /// <summary>
        /// 周
        /// </summary>
        Week = 3,

        /// <summary>
        /// 月
        /// </summary>
        Month = 4,

        /// <summary>
        /// Used when the report period is not split into segments.
        /// </summary>
        NotSplite = 5
    }
}
