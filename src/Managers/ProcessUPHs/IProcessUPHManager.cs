/*
 * Declares the contract for adding OK and NG counts of processed units and exposing them as
 * totals, hourly UPH and batch UPH. Each scope has an OK/NG property pair and a refresh event, and
 * it extends the generic manager over ProcessUPHEntity.
 */
using System;
using System.Threading.Tasks;

using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Managers.SQLiteManagers;

namespace Garretor.Dispenser.Managers.ProcessUPHs
{
    /// <summary>
    /// UPH数据管理接口
    /// </summary>
    public interface IProcessUPHManager : ISQLiteManager<ProcessUPHEntity>
    {
        /// <summary>
        /// Takes the OK and NG counts separately, so each scope keeps the two figures apart.
        /// </summary>
        Task ProcessUPHRecord(int OKCount, int NGCount);

        #region For Statistics

        /// <summary>
        /// 为了获取工序总产数
        /// </summary>
        int ProcessTotal_OK { get; }

        /// <summary>
        /// 为了获取工序总NG数
        /// </summary>
        int ProcessTotal_NG { get; }

        /// <summary>
        /// 为了获取每小时工序UPH
        /// </summary>
        int ProcessUPH_OK { get; }
        /// <summary>
        /// NG counterpart of ProcessUPH_OK.
        /// </summary>
        int ProcessUPH_NG { get; }

        /// <summary>
        /// 为了获取批次UPH
        /// </summary>
        int BatchUPH_OK { get; }
        /// <summary>
        /// NG counterpart of BatchUPH_OK.
        /// </summary>
        int BatchUPH_NG { get; }

        /// <summary>
        /// 计算工序每小时的UPH
        /// </summary>
        event EventHandler<Tuple<DateTime, int, int>> OnHourUPHRefresh;
        /// <summary>
        /// 计算当前批次的UPH
        /// </summary>
        event EventHandler<Tuple<int, int>> OnBatchUPHRefresh;
        /// <summary>
        /// 计算当天工序的UPH
        /// </summary>
        event EventHandler<Tuple<int, int>> OnProcessUPHRefresh;
        /// <summary>
        /// Raised with two counts for the running totals, in the same shape as the batch and
        /// process events.
        /// </summary>
        event EventHandler<Tuple<int, int>> OnProcessTotalRefresh;
        #endregion

        /// <summary>
        /// Targets only the batch counters, since each scope has its own clear method.
        /// </summary>
        Task<bool> BatchUPHsClear();

        /// <summary>
        /// Clears the hourly process UPH scope only.
        /// </summary>
        Task<bool> ProcessUPHsClear();

        /// <summary>
        /// Clears the total OK and NG scope only.
        /// </summary>
        Task<bool> ProcessTotalClear();
    }
}
