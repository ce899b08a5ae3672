using System;
using System.Data;
using System.Threading.Tasks;
using Garretor.Dispenser.Enums;

namespace Garretor.Dispenser.Managers.ProcessReports
{
    /// <summary>
    /// 产能管理接口
    /// </summary>
    public interface IProcessReportManager
    {
        /// <summary>
        /// 检查工序数据库完整性
        /// </summary>
        /// <returns></returns>
        Task<bool> CheckProcessDatabase();
        /// <summary>
        /// 获取工序报表
        /// </summary>
        /// <param name="productDataTable"></param>
        /// <param name="yieldDataTable"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="segmentType"></param>
        /// <param name="EquipID"></param>
        /// <returns></returns>
        Task<(DataTable, DataTable)> GetProcessReport(DataTable productDataTable, DataTable yieldDataTable, DateTime startTime, DateTime endTime, ReportSegmentType segmentType, string EquipID, int Index);
        /// <summary>
        /// 获取UPH报表
        /// </summary>
        /// <param name="productDataTable"></param>
        /// <param name="yieldDataTable"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="segmentType"></param>
        /// <param name="EquipID"></param>
        /// <returns></returns>
        Task<(DataTable, DataTable)> GetUPHReport(DataTable productDataTable, DataTable yieldDataTable, DateTime startTime, DateTime endTime, ReportSegmentType segmentType, string EquipID, int Index);
        /// <summary>
        /// 获取工序对比报表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        Task<DataTable> GetProcessUnitReport(DateTime startTime, DateTime endTime);
        /// <summary>
        /// 更新数据统计
        /// </summary>
        /// <param name="productDataTable"></param>
        /// <param name="yieldDataTable"></param>
        /// <returns></returns>
        (DataTable, DataTable) UpdateTablesStatistics(DataTable productDataTable, DataTable yieldDataTable);
        /// <summary>
        /// 切换工序数据库文件
        /// </summary>
        /// <param name="dbFilename"></param>
        void SwitchDispDatas(string dbFilename = null);
    }
}
