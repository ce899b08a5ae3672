using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Enums;
using Garretor.Repositories;

namespace Garretor.Dispenser.Managers.ProcessDatas
{
    /// <summary>
    /// 工序Data管理接口
    /// </summary>
    public interface IProcessDataManager
    {
        /// <summary>
        /// Marks the start of the process with this processId. This is the only call that names the
        /// unit, so the unit must be known when the process starts, not when it ends. Call it
        /// before ProcessEnd with the same processId.
        /// </summary>
        Task ProcessStart(string processId, string unitId);

        /// <summary>
        /// Closes the process opened by ProcessStart under the same processId and records its
        /// result. It takes no unit and no start time, so the processId alone must identify the
        /// open process that ProcessStart began.
        /// </summary>
        Task ProcessEnd(string processId, ProcessResultType result);
        /// <summary>
        /// 插入工序记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task InsertAsync(ProcessDataEntity entity);
        /// <summary>
        /// 插入多条工序记录
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        Task InsertManyAsync(List<ProcessDataEntity> entities);
        /// <summary>
        /// 更新工序记录
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task UpdateAsync(ProcessDataEntity entity);
        /// <summary>
        /// 更新多条工序记录
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        Task UpdateManyAsync(List<ProcessDataEntity> entities);
        /// <summary>
        /// 获取一条工序记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<ProcessDataEntity> GetAsync(long id);
        /// <summary>
        /// 获取一条工序记录
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        Task<ProcessDataEntity> GetAsync(Expression<Func<ProcessDataEntity, bool>> predicate);
        /// <summary>
        /// 获取所有工序记录数量
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        Task<long> GetCountAsync(Expression<Func<ProcessDataEntity, bool>> predicate);
        /// <summary>
        /// 获取所有工序记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<List<ProcessDataEntity>> GetListAsync(int pageIndex, int pageSize = 10);
        /// <summary>
        /// 获取所有工序记录和总数
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<(List<ProcessDataEntity> list, long count)> GetListAndCountAsync(int pageIndex, int pageSize = 10);
        /// <summary>
        /// 根据条件获取工序记录和总数
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<(List<ProcessDataEntity> list, long count)> GetListAndCountAsync(Expression<Func<ProcessDataEntity, bool>> predicate, Action<IOrderBy<ProcessDataEntity>> orderBy, int pageIndex = 0, int pageSize = 50);
        /// <summary>
        /// 删除一条记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task DeleteAsync(long id);
        /// <summary>
        /// 删除多条记录
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task DeleteManyAsync(List<long> ids);
    }
}
