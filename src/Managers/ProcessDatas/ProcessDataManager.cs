/*
 * Stores process records in seven weekday entity types, ProcessDataEntity1 for Monday through
 * ProcessDataEntity7 for Sunday, picking the type from the current local day on every insert,
 * update, process start and process end. Writes copy the incoming ProcessDataEntity into that
 * day's subtype with AutoValueCopy before handing it to the repository. Reads go through the base
 * ProcessDataEntity type, and deletes by id hit all seven types. ProcessStart inserts a row keyed
 * by process id, and ProcessEnd later finds it and stamps the result and end time. A timer started
 * in the constructor and by the hosted-service hooks periodically clears older rows from the
 * weekday type that comes round next.
 */
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Managers.ProcessDatas;
using Garretor.Repositories;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Garretor.Dispenser.Managers.ProcessDatas
{
    /// <summary>
    /// Acts both as the data manager and as a hosted service, so the host can start and stop the
    /// cleanup timer along with the application.
    /// </summary>
    public class ProcessDataManager : IProcessDataManager, IHostedService
    {
        private  IRepository _repository { get; }
        /// <summary>
        /// Drives _timer_Elapsed; it is created and subscribed in the constructor before any start
        /// call.
        /// </summary>
        System.Timers.ISingleExecutionTimer _timer;
        public ProcessDataManager(IRepository repository)
        {

            _repository = repository;

            // 1000 * 60 * 10 = 600000 milliseconds, which is ten minutes.
            _timer = new System.Timers.SingleExecutionTimer(1000d * 60 * 10);
            _timer.Elapsed += _timer_Elapsed;
           
            // Starts the timer during construction, so cleanup runs even if the host never calls
            // StartAsync; the returned task is not awaited, and StartAsync finishes synchronously.
            StartAsync(default);

        }

        /// <summary>
        /// Builds a new TChild and copies into it every public property of TParent that has both a
        /// getter and a setter, found by reflection. The copy is shallow: reference-typed values
        /// are shared, and properties declared only on TChild keep their defaults.
        /// </summary>
        static TChild AutoValueCopy<TParent, TChild>(TParent parent)
            where TChild : TParent, new()
        {
            TChild child = new TChild();

            var ParentType = typeof(TParent);


            // Reads the properties of TParent rather than TChild, so only the members the two
            // types share are copied.
            var Properts = ParentType.GetProperties();

            foreach (var item in Properts)
            {

                // Read-only or write-only properties are skipped, because a value cannot be both
                // read from the source and written to the target.
                if (item.CanRead && item.CanWrite)
                {
                    item.SetValue(child, item.GetValue(parent)); 
                }
            }

            return child;
        }

        /// <summary>
        /// Applies AutoValueCopy to each element and collects the results into a new list, so the
        /// sequence is fully copied before the repository sees it.
        /// </summary>
        static IEnumerable<TChild> AutoValueBulkCopy<TParent, TChild>(IEnumerable<TParent> parent)
            where TChild : TParent, new()
        {
            List<TChild> Childs = new List<TChild>();
            parent.ForEach(data =>
            {
                Childs.Add(AutoValueCopy<TParent, TChild>(data));
            });

            return Childs;
        }

        /// <summary>
        /// Writes the entity into the current day's type, for example a call on a Wednesday inserts
        /// a ProcessDataEntity3 copy; the caller's object itself is not stored.
        /// </summary>
        public async Task InsertAsync(ProcessDataEntity entity)
        {
            // Uses the local clock, so the target type switches at local midnight.
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity1>(entity));
                    break;
                case DayOfWeek.Tuesday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity2>(entity));
                    break;
                case DayOfWeek.Wednesday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity3>(entity));
                    break;
                case DayOfWeek.Thursday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity4>(entity));
                    break;
                case DayOfWeek.Friday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity5>(entity));
                    break;
                case DayOfWeek.Saturday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity6>(entity));
                    break;
                case DayOfWeek.Sunday:
                    await _repository.InsertAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity7>(entity));
                    break;
                // DateTime.DayOfWeek always yields one of the seven named days, so this branch
                // does nothing in practice.
                default:
                    break;
            }
        }

        /// <summary>
        /// Bulk form of InsertAsync: every element is copied into the current day's type and the
        /// whole list is inserted in one repository call.
        /// </summary>
        public async Task InsertManyAsync(List<ProcessDataEntity> entities)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity1>(entities));
                    break;
                case DayOfWeek.Tuesday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity2>(entities));
                    break;
                case DayOfWeek.Wednesday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity3>(entities));
                    break;
                case DayOfWeek.Thursday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity4>(entities));
                    break;
                case DayOfWeek.Friday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity5>(entities));
                    break;
                case DayOfWeek.Saturday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity6>(entities));
                    break;
                case DayOfWeek.Sunday:
                    await _repository.InsertManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity7>(entities));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates through the current day's type, so a record written on another day is targeted
        /// in a different type than the one it was inserted into.
        /// </summary>
        public async Task UpdateAsync(ProcessDataEntity entity)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity1>(entity));
                    break;
                case DayOfWeek.Tuesday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity2>(entity));
                    break;
                case DayOfWeek.Wednesday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity3>(entity));
                    break;
                case DayOfWeek.Thursday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity4>(entity));
                    break;
                case DayOfWeek.Friday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity5>(entity));
                    break;
                case DayOfWeek.Saturday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity6>(entity));
                    break;
                case DayOfWeek.Sunday:
                    await _repository.UpdateAsync(AutoValueCopy<ProcessDataEntity, ProcessDataEntity7>(entity));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Bulk form of UpdateAsync, copying every element into the current day's type before one
        /// repository call.
        /// </summary>
        public async Task UpdateManyAsync(List<ProcessDataEntity> entities)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity1>(entities));
                    break;
                case DayOfWeek.Tuesday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity2>(entities));
                    break;
                case DayOfWeek.Wednesday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity3>(entities));
                    break;
                case DayOfWeek.Thursday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity4>(entities));
                    break;
                case DayOfWeek.Friday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity5>(entities));
                    break;
                case DayOfWeek.Saturday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity6>(entities));
                    break;
                case DayOfWeek.Sunday:
                    await _repository.UpdateManyAsync(AutoValueBulkCopy<ProcessDataEntity, ProcessDataEntity7>(entities));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads use the base ProcessDataEntity type, not a numbered subtype, so what they see
        /// depends on how the repository resolves that type.
        /// </summary>
        public virtual async Task<ProcessDataEntity> GetAsync(long id)
        {
            return await _repository.GetAsync<ProcessDataEntity>(id);
        }

        public async Task<ProcessDataEntity> GetAsync(System.Linq.Expressions.Expression<Func<ProcessDataEntity, bool>> predicate)
        {
            return await _repository.GetAsync(predicate);
        }

        public async Task<long> GetCountAsync(System.Linq.Expressions.Expression<Func<ProcessDataEntity, bool>> predicate)
        {
            return await _repository.GetCountAsync(predicate);
        }

        /// <summary>
        /// Returns one page of all records, newest Id first, and discards the total count the
        /// repository also returns.
        /// </summary>
        public async Task<List<ProcessDataEntity>> GetListAsync(int pageIndex, int pageSize = 10)
        {
            var (list, count) = await _repository.GetListAsync<ProcessDataEntity>(predicate: pv => true,
                                                      orderBy: (orderBy) =>
                                                      {
                                                          orderBy.OrderByDescending(r => r.Id);
                                                      }
                ,
                                                      pageIndex: pageIndex,
                                                      pageSize: pageSize
                                                      );
            return list;
        }

        /// <summary>
        /// Same query as GetListAsync, but keeps the total count alongside the page.
        /// </summary>
        public async Task<(List<ProcessDataEntity> list, long count)> GetListAndCountAsync(int pageIndex, int pageSize = 10)
        {
            return await _repository.GetListAsync<ProcessDataEntity>(predicate: pv => true,
                                                      orderBy: (orderBy) =>
                                                      {
                                                          orderBy.OrderByDescending(r => r.Id);
                                                      }
                ,
                                                      pageIndex: pageIndex,
                                                      pageSize: pageSize
                                                      );
        }

        /// <summary>
        /// Passes the caller's filter, ordering and paging straight through; defaults here are page
        /// 0 and 50 rows, unlike the 10-row default of the overloads above.
        /// </summary>
        public async Task<(List<ProcessDataEntity> list, long count)> GetListAndCountAsync(
          System.Linq.Expressions.Expression<Func<ProcessDataEntity, bool>> predicate,
          Action<IOrderBy<ProcessDataEntity>> orderBy,
          int pageIndex = 0,
          int pageSize = 50)
        {
            return await _repository.GetListAsync<ProcessDataEntity>(predicate: predicate,
                                                                     orderBy: orderBy,
                                                                     pageIndex: pageIndex,
                                                                     pageSize: pageSize
                                                      );
        }

        /// <summary>
        /// Removes the id from each of the seven types in turn, since the record could have been
        /// written on any day; an id absent from a type is simply attempted there too.
        /// </summary>
        public async Task DeleteAsync(long id)
        {
            await _repository.DeleteAsync<ProcessDataEntity1>(id);
            await _repository.DeleteAsync<ProcessDataEntity2>(id);
            await _repository.DeleteAsync<ProcessDataEntity3>(id);
            await _repository.DeleteAsync<ProcessDataEntity4>(id);
            await _repository.DeleteAsync<ProcessDataEntity5>(id);
            await _repository.DeleteAsync<ProcessDataEntity6>(id);
            await _repository.DeleteAsync<ProcessDataEntity7>(id);
        }

        /// <summary>
        /// Bulk form of DeleteAsync, issuing one DeleteManyAsync per weekday type with the same id
        /// list.
        /// </summary>
        public async Task DeleteManyAsync(List<long> ids)
        {
            await _repository.DeleteManyAsync<ProcessDataEntity1>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity2>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity3>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity4>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity5>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity6>(ids);
            await _repository.DeleteManyAsync<ProcessDataEntity7>(ids);
        }



        /// <summary>
        /// Records the result in today's type and, during the first hour after midnight, also in
        /// yesterday's type.
        /// </summary>
        public async Task ProcessEnd(string processId, Enums.ProcessResultType result)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await ProcessUpdate<ProcessDataEntity1>(processId, result);  
                    break;
                case DayOfWeek.Tuesday:
                    await ProcessUpdate<ProcessDataEntity2>(processId, result);
                    break;
                case DayOfWeek.Wednesday:
                    await ProcessUpdate<ProcessDataEntity3>(processId, result);
                    break;
                case DayOfWeek.Thursday:
                    await ProcessUpdate<ProcessDataEntity4>(processId, result);
                    break;
                case DayOfWeek.Friday:
                    await ProcessUpdate<ProcessDataEntity5>(processId, result);
                    break;
                case DayOfWeek.Saturday:
                    await ProcessUpdate<ProcessDataEntity6>(processId, result);
                    break;
                case DayOfWeek.Sunday:
                    await ProcessUpdate<ProcessDataEntity7>(processId, result);
                    break;
                default:
                    break;
            }

            // Hour < 1 means 00:00 to 00:59. Example: a process started Monday 23:50 lives in
            // ProcessDataEntity1. If it ends Tuesday 00:20, the first switch finds nothing in
            // ProcessDataEntity2 and returns quietly, and this block updates ProcessDataEntity1.
            if(DateTime.Now.Hour < 1)
            {
                // Maps each day to the previous day's type, with Monday wrapping back to Sunday's
                // ProcessDataEntity7.
                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        await ProcessUpdate<ProcessDataEntity7>(processId, result);
                        break;
                    case DayOfWeek.Tuesday:
                        await ProcessUpdate<ProcessDataEntity1>(processId, result);
                        break;
                    case DayOfWeek.Wednesday:
                        await ProcessUpdate<ProcessDataEntity2>(processId, result);
                        break;
                    case DayOfWeek.Thursday:
                        await ProcessUpdate<ProcessDataEntity3>(processId, result);
                        break;
                    case DayOfWeek.Friday:
                        await ProcessUpdate<ProcessDataEntity4>(processId, result);
                        break;
                    case DayOfWeek.Saturday:
                        await ProcessUpdate<ProcessDataEntity5>(processId, result);
                        break;
                    case DayOfWeek.Sunday:
                        await ProcessUpdate<ProcessDataEntity6>(processId, result);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Inserts a fresh start row into the current day's type; the matching ProcessEnd must find
        /// it by process id.
        /// </summary>
        public async Task ProcessStart(string processId, string unitId)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    await ProcessInsert<ProcessDataEntity1>(processId, unitId);
                    break;
                case DayOfWeek.Tuesday:
                    await ProcessInsert<ProcessDataEntity2>(processId, unitId);
                    break;
                case DayOfWeek.Wednesday:
                    await ProcessInsert<ProcessDataEntity3>(processId, unitId);
                    break;
                case DayOfWeek.Thursday:
                    await ProcessInsert<ProcessDataEntity4>(processId, unitId);
                    break;
                case DayOfWeek.Friday:
                    await ProcessInsert<ProcessDataEntity5>(processId, unitId);
                    break;
                case DayOfWeek.Saturday:
                    await ProcessInsert<ProcessDataEntity6>(processId, unitId);
                    break;
                case DayOfWeek.Sunday:
                    await ProcessInsert<ProcessDataEntity7>(processId, unitId);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Looks up one row of the given type by process id and sets its result and end time. A
        /// missing row is silently ignored, so ProcessEnd can probe both today's and yesterday's
        /// types.
        /// </summary>
        private async Task ProcessUpdate<TProcessDataEntity>(string processId, Enums.ProcessResultType result)
           where TProcessDataEntity : ProcessDataEntity, new()
        {
            // If several rows share the process id, which one the repository returns decides which
            // one is updated.
            var entity = await _repository.GetAsync<TProcessDataEntity>(e => e.ProcessId.Equals(processId));
            if (entity == null)
            {
                return;
            }
            // Only these two fields change; ProcessStartTime and UnitId from ProcessInsert are
            // kept.
            entity.ProcessResult = result;
            entity.ProcessEndTime = DateTime.Now;

            await  _repository.UpdateAsync<TProcessDataEntity>(entity);
        }


        /// <summary>
        /// Creates the start row; ProcessResult and ProcessEndTime keep their default values until
        /// ProcessUpdate fills them.
        /// </summary>
        private async Task ProcessInsert<TProcessDataEntity>(string processId, string unitId)
          where TProcessDataEntity : ProcessDataEntity, new()
        {
            var entity= new TProcessDataEntity();
            entity.ProcessStartTime=DateTime.Now;
            entity.ProcessId = processId;
            entity.UnitId = unitId;
            await _repository.InsertAsync<TProcessDataEntity>(entity);
        }

        /// <summary>
        /// Deletes every row of the given type whose CreationTime is earlier than processTime.
        /// </summary>
        private async Task ProcessDelete<TProcessDataEntity>(DateTime processTime)
            where TProcessDataEntity : ProcessDataEntity, new()
        {
            await _repository.DeleteAsync<TProcessDataEntity>(p => p.CreationTime < processTime);
        }



        /// <summary>
        /// Declared async void to match the timer event signature, so nothing awaits the deletes it
        /// issues.
        /// </summary>
        private async void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DateTime nowTime = DateTime.Now;
            // Cleanup runs only when the tick falls in minutes 10 through 20 of the hour. That is
            // an eleven-minute window, one minute wider than the timer's ten-minute value.
            if (nowTime.Minute >= 10 && nowTime.Minute <= 20)
            {
                // Truncates the time to the whole hour, then goes back six days.
                var time = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, 0, 0).AddDays(-6);
                // Example: now Wednesday 14:15 gives time = last Thursday 14:00 and targetTime =
                // last Thursday 15:00. Thursday's type ProcessDataEntity4 then loses rows created
                // before that moment, the day before Thursday comes round again.
                var targetTime = time.AddHours(1);
                // Chooses the type from targetTime's weekday rather than today's. At 23:xx the
                // extra hour rolls targetTime to midnight of the following day, so that day's type
                // is purged instead.
                switch (targetTime.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        await ProcessDelete<ProcessDataEntity1>(targetTime);
                        break;
                    case DayOfWeek.Tuesday:
                        await ProcessDelete<ProcessDataEntity2>(targetTime);
                        break;
                    case DayOfWeek.Wednesday:
                        await ProcessDelete<ProcessDataEntity3>(targetTime);
                        break;
                    case DayOfWeek.Thursday:
                        await ProcessDelete<ProcessDataEntity4>(targetTime);
                        break;
                    case DayOfWeek.Friday:
                        await ProcessDelete<ProcessDataEntity5>(targetTime);
                        break;
                    case DayOfWeek.Saturday:
                        await ProcessDelete<ProcessDataEntity6>(targetTime);
                        break;
                    case DayOfWeek.Sunday:
                        await ProcessDelete<ProcessDataEntity7>(targetTime);
                        break;
                }
            }
        }

        /// <summary>
        /// Starts the timer; the cancellation token is not consulted.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _timer.Start();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Stops the timer so no further cleanup ticks fire; the token is not consulted.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _timer.Stop();
            await Task.CompletedTask;
        }
    }
}
