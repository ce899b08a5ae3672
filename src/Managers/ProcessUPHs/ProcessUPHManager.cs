/*
 * Keeps the dispenser's production counts in three forms: one hourly OK/NG row per hour key in the
 * ProcessUPHEntity table, running in-memory totals, and four process and shift counters kept as
 * text in DispNumEntity rows. ProcessUPHRecord adds each reported count to the hour row, the
 * totals and the counters, saves them and raises the refresh events. GetBatchTime derives day and
 * night shift windows from the configured start and end times. The constructor loads everything
 * through InitAmount and arms a timer that clears the shift counters five seconds after the
 * current shift ends. ProcessNums is the shared list of counter rows that every writer edits in
 * place and saves together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garretor.Dispenser.Entities.DispConfigs;
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Managers.SQLiteManagers;
using Garretor.Generator;
using Garretor.Repositories;
using Garretor.Timer;

namespace Garretor.Dispenser.Managers.ProcessUPHs
{
    /// <summary>
    /// UPH管理
    /// </summary>
    public class ProcessUPHManager : SQLiteManager<ProcessUPHEntity>, IProcessUPHManager
    {
        /// <summary>
        /// Same repository handed to the base class; every read and write in this class goes
        /// through it.
        /// </summary>
        private readonly IRepository _repository;

        /// <summary>
        /// 总OK数
        /// </summary>
        public int ProcessTotal_OK { get; private set; }
        /// <summary>
        /// 总NG数
        /// </summary>
        public int ProcessTotal_NG { get; private set; }
        /// <summary>
        /// 制程OK数
        /// </summary>
        public int ProcessUPH_OK { get; private set; }
        /// <summary>
        /// 制程NG数
        /// </summary>
        public int ProcessUPH_NG { get; private set; }
        /// <summary>
        /// 班次OK数
        /// </summary>
        public int BatchUPH_OK { get; private set; }
        /// <summary>
        /// 班次NG数
        /// </summary>
        public int BatchUPH_NG { get; private set; }

        /// <summary>
        /// 当前班次开始时间
        /// </summary>
        private DateTime BatchStartTime { get; set; }

        /// <summary>
        /// 当前班次结束时间
        /// </summary>
        private DateTime BatchEndTime { get; set; }

        /// <summary>
        /// Second-truncated copy of the shift start and end the timer was last armed for. Item2
        /// plus five seconds sets the timer delay, and Item1 is compared in the Elapsed handler to
        /// tell whether the shift window has moved since then.
        /// </summary>
        private Tuple<DateTime, DateTime> BatchEndRefreshBeginTimes;

        /// <summary>
        /// UPH数据库集
        /// </summary>
        private List<Entities.DispNumEntity> ProcessNums { get; set; }

        /// <summary>
        /// 班次结束刷新定时器
        /// </summary>
        private System.Timers.Timer BatchEndRefreshTimer { get; set; }

        /// <summary>
        /// 班次UPH刷新事件
        /// </summary>
        public event EventHandler<Tuple<int, int>>? OnBatchUPHRefresh;
        /// <summary>
        /// 制程UPH刷新事件
        /// </summary>
        public event EventHandler<Tuple<int, int>>? OnProcessUPHRefresh;
        /// <summary>
        /// 制程总产量事件
        /// </summary>
        public event EventHandler<Tuple<int, int>>? OnProcessTotalRefresh;
        /// <summary>
        /// 小时UPH刷新
        /// </summary>
        public event EventHandler<Tuple<DateTime, int, int>>? OnHourUPHRefresh;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="repository"></param>
        public ProcessUPHManager(IRepository repository) : base(repository)
        {
            // The events raised inside InitAmount here reach no handler, because nothing can
            // subscribe before the constructor returns.
            _repository = repository;
            // The counters are loaded before the constructor returns, so BatchStartTime, BatchEndTime
            // and ProcessNums are set for the lines below and for every later call, and a failed
            // load is thrown to the caller.
            InitAmount().GetAwaiter().GetResult();
            //更新班次刷新定时时间
            BatchEndRefreshBeginTimes = Tuple.Create(
                new DateTime(BatchStartTime.Year, BatchStartTime.Month, BatchStartTime.Day,
                BatchStartTime.Hour, BatchStartTime.Minute, BatchStartTime.Second),
                new DateTime(BatchEndTime.Year, BatchEndTime.Month, BatchEndTime.Day,
                BatchEndTime.Hour, BatchEndTime.Minute, BatchEndTime.Second));
            // The timer is armed against the second-truncated shift end built above.
            BatchEndRefreshTimer = new System.Timers.Timer();
            BatchEndRefreshTimer.Elapsed += BatchEndRefreshTimer_Elapsed;
            // Milliseconds until five seconds past the shift end. With the shift ending at
            // 19:00:00 and now 18:00:00, this is 3,600,000 + 5,000 = 3,605,000 ms.
            BatchEndRefreshTimer.Interval = (BatchEndRefreshBeginTimes.Item2.AddSeconds(5) - DateTime.Now).TotalMilliseconds;
            BatchEndRefreshTimer.Start();
        }

        /// <summary>
        /// 初始化产量
        /// </summary>
        /// <returns></returns>
        private async Task InitAmount()
        {
            #region "制程UPH初始化" 
            // GetBatchTime(0) yields the current shift window, which later decides whether saved
            // shift counts still apply.
            var (frontStartTime, frontEndTime) = GetBatchTime(-1); //恒为前班次时间
            (BatchStartTime, BatchEndTime) = GetBatchTime(0);  //恒为当前班次时间
            // Totals are summed from every hourly row.
            var (dataList, dataTotalCount) = await _repository.GetListAsync<ProcessUPHEntity>(x => true, 0, int.MaxValue);
            // With an empty table both sums are 0.
            ProcessTotal_OK = dataList.Sum(x => x.OKQuantity);
            ProcessTotal_NG = dataList.Sum(x => x.NGQuantity);
            OnProcessTotalRefresh?.Invoke(this, Tuple.Create(ProcessTotal_OK, ProcessTotal_NG));
            #endregion

            #region "更新班次UPH、制程UPH" 
            // recordTime stays default (DateTime.MinValue) when no BatchUPH_NG row exists, so the
            // window check below fails and the shift counters are cleared.
            long numTotalCount = 0;
            DateTime recordTime = default;
            (ProcessNums, numTotalCount) = await _repository.GetListAsync<Entities.DispNumEntity>(x =>
            x.ItemName_en == "ProcessUPH_OK" || x.ItemName_en == "ProcessUPH_NG" || x.ItemName_en ==
            "BatchUPH_OK" || x.ItemName_en == "BatchUPH_NG", 0, 50);
            // Only the first 50 matching rows are read. If a name appears twice, the last row
            // processed sets the value.
            ProcessNums.ForEach(x =>
            {
                switch (x.ItemName_en)
                {
                    case "ProcessUPH_OK":
                        // A missing or non-numeric ItemDecimal makes TryParse yield 0, so the
                        // counter starts at 0.
                        _ = int.TryParse(x.ItemDecimal, out var i3);
                        ProcessUPH_OK = i3;
                        break;
                    case "ProcessUPH_NG":
                        _ = int.TryParse(x.ItemDecimal, out var i4);
                        ProcessUPH_NG = i4;
                        break;
                    case "BatchUPH_OK":
                        _ = int.TryParse(x.ItemDecimal, out var i5);
                        BatchUPH_OK = i5;
                        break;
                    case "BatchUPH_NG":
                        _ = int.TryParse(x.ItemDecimal, out var i6);
                        BatchUPH_NG = i6;
                        // Only the BatchUPH_NG row's RefreshTime is used to judge whether the
                        // stored shift counts belong to the current shift.
                        recordTime = x.RefreshTime;
                        break;
                }
            });
            // Counts last saved inside the current shift window are kept and published. Otherwise
            // they come from an earlier shift, and BatchUPHsClear zeroes and saves them, which
            // also raises the shift event.
            if (recordTime.Between(BatchStartTime, BatchEndTime))
                OnBatchUPHRefresh?.Invoke(this, Tuple.Create(BatchUPH_OK, BatchUPH_NG));
            else
                await BatchUPHsClear();
            // Process counters are never reset by shift changes, only by ProcessUPHsClear or
            // ProcessTotalClear.
            OnProcessUPHRefresh?.Invoke(this, Tuple.Create(ProcessUPH_OK, ProcessUPH_NG));
            #endregion
        }

        /// <summary>
        /// 计算班次时间
        /// </summary>
        /// <param name="type">-1表示前班次，0表示当前班次，1表示后班次</param>
        /// <returns></returns>
        internal (DateTime, DateTime) GetBatchTime(int type)
        {
            // now is read once, so all six windows below are built from the same date.
            var now = DateTime.Now;
            DateTime dayStartTime;
            // The configured time gets ":00" appended as seconds. If the string does not parse,
            // fixed defaults apply: day shift 07:00–19:00 today, night shift 19:00 today to 07:00
            // tomorrow.
            if (DateTime.TryParse($"{now:yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.DayWork.StartTime}:00", out var t1))
                dayStartTime = t1;
            else
                dayStartTime = DateTime.Parse($"{now:yyyy-MM-dd} 07:00:00");

            DateTime dayEndTime;
            if (DateTime.TryParse($"{now:yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.DayWork.EndTime}:00", out var t2))
                dayEndTime = t2;
            else
                dayEndTime = DateTime.Parse($"{now:yyyy-MM-dd} 19:00:00");

            DateTime nightStartTime;
            if (DateTime.TryParse($"{now:yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.NightWork.StartTime}:00", out var t3))
                nightStartTime = t3;
            else
                nightStartTime = DateTime.Parse($"{now:yyyy-MM-dd} 19:00:00");

            DateTime nightEndTime;
            if (DateTime.TryParse($"{now.AddDays(1):yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.NightWork.EndTime}:00", out var t4))
                nightEndTime = t4;
            else
                nightEndTime = DateTime.Parse($"{now.AddDays(1):yyyy-MM-dd} 07:00:00");

            // The "dawn" window is last night's shift, from yesterday's night start to today's
            // night end, covering the early hours before the day shift.
            DateTime dawnStartTime;
            if (DateTime.TryParse($"{now.AddDays(-1):yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.NightWork.StartTime}:00", out var t5))
                dawnStartTime = t5;
            else
                dawnStartTime = DateTime.Parse($"{now.AddDays(-1):yyyy-MM-dd} 19:00:00");

            DateTime dawnEndTime;
            if (DateTime.TryParse($"{now:yyyy-MM-dd} {GlobalManager.Instance.DispConfig.Work.NightWork.EndTime}:00", out var t6))
                dawnEndTime = t6;
            else
                dawnEndTime = DateTime.Parse($"{now:yyyy-MM-dd} 07:00:00");

            // Gives the shift before the one that now falls in. Case 2 (tonight) gives today's day
            // shift. Case 3 (early morning) gives yesterday's day shift. Any other case (day
            // shift) gives the night that ended this morning.
            Func<int, (DateTime, DateTime)> BatchTimeBeforePredicate_Night = (batchSeq) =>
            {
                switch (batchSeq)
                {
                    case 2:
                        return (dayStartTime, dayEndTime);
                    case 3:
                        return (dayStartTime.AddDays(-1), dayEndTime.AddDays(-1));
                    default:
                        return (dawnStartTime, dawnEndTime);
                }
            };

            // Gives the shift after the one that now falls in. Case 2 gives tomorrow's day shift,
            // case 3 gives today's day shift, and any other case gives tonight's shift.
            Func<int, (DateTime, DateTime)> BatchTimeNextPredicate_Night = (batchSeq) =>
            {
                switch (batchSeq)
                {
                    case 2:
                        return (dayStartTime.AddDays(1), dayEndTime.AddDays(1));
                    case 3:
                        return (dayStartTime, dayEndTime);
                    default:
                        return (nightStartTime, nightEndTime);
                }
            };

            // Windows are tried in order: day, then night, then dawn. With the defaults and now at
            // 03:00, only dawn matches. The current shift is then yesterday 19:00 to today 07:00,
            // and the previous one is yesterday 07:00–19:00. If no window matches, today's day
            // shift is returned for every type.
            if (now.BetweenEnd(dayStartTime, dayEndTime))
                return type < 0 ? BatchTimeBeforePredicate_Night(1) : type == 0 ? (dayStartTime, dayEndTime) : BatchTimeNextPredicate_Night(1);
            else if (now.BetweenEnd(nightStartTime, nightEndTime))
                return type < 0 ? BatchTimeBeforePredicate_Night(2) : type == 0 ? (nightStartTime, nightEndTime) : BatchTimeNextPredicate_Night(2);
            else if (now.BetweenEnd(dawnStartTime, dawnEndTime))
                return type < 0 ? BatchTimeBeforePredicate_Night(3) : type == 0 ? (dawnStartTime, dawnEndTime) : BatchTimeNextPredicate_Night(3);
            else
                return (dayStartTime, dayEndTime);
        }

        /// <summary>
        /// 班次产量清空
        /// </summary>
        /// <returns></returns>
        public async Task<bool> BatchUPHsClear()
        {
            // Only the two shift counters are zeroed. Every row in ProcessNums still gets a new
            // RefreshTime, including the BatchUPH_NG row that InitAmount uses to date the shift
            // counts.
            BatchUPH_OK = 0;
            BatchUPH_NG = 0;
            for (int i = 0; i < ProcessNums.Count; i++)
            {
                switch (ProcessNums[i].ItemName_en)
                {
                    case "BatchUPH_OK":
                        ProcessNums[i].ItemDecimal = $"{BatchUPH_OK}";
                        break;
                    case "BatchUPH_NG":
                        ProcessNums[i].ItemDecimal = $"{BatchUPH_NG}";
                        break;
                    default:
                        break;
                }
                ProcessNums[i].RefreshTime = DateTime.Now;
            }
            // All counter rows are saved in one call. If ProcessNums is empty, nothing is changed
            // but the event is still raised with zeros.
            await _repository.UpdateManyAsync(ProcessNums);
            OnBatchUPHRefresh?.Invoke(this, Tuple.Create(BatchUPH_OK, BatchUPH_NG));
            return true;
        }

        /// <summary>
        /// 制程产量清空
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ProcessUPHsClear()
        {
            // Mirrors BatchUPHsClear for the process counters. The shift counters keep their
            // values but their rows' RefreshTime is updated too.
            ProcessUPH_OK = 0;
            ProcessUPH_NG = 0;
            for (int i = 0; i < ProcessNums.Count; i++)
            {
                switch (ProcessNums[i].ItemName_en)
                {
                    case "ProcessUPH_OK":
                        ProcessNums[i].ItemDecimal = $"{ProcessUPH_OK}";
                        break;
                    case "ProcessUPH_NG":
                        ProcessNums[i].ItemDecimal = $"{ProcessUPH_NG}";
                        break;
                    default:
                        break;
                }
                ProcessNums[i].RefreshTime = DateTime.Now;
            }
            await _repository.UpdateManyAsync(ProcessNums);
            OnProcessUPHRefresh?.Invoke(this, Tuple.Create(ProcessUPH_OK, ProcessUPH_NG));
            return true;
        }

        /// <summary>
        /// 产量管理，制程总产量
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ProcessTotalClear()
        {
            // Removes every hourly row, so the totals recomputed by InitAmount become 0.
            await _repository.DeleteAsync<Entities.ProcessDatas.ProcessUPHEntity>(x => true);
            if (ProcessNums.Count > 0)
            {
                for (int i = 0; i < ProcessNums.Count; i++)
                {
                    // All four counter rows are zeroed here, not just the process ones.
                    ProcessNums[i].ItemDecimal = $"{0}";
                    ProcessNums[i].RefreshTime = DateTime.Now;
                }
                await _repository.UpdateManyAsync(ProcessNums);
            }
            // Reloads from the database. This rebuilds ProcessNums, recomputes the shift window
            // and raises the total, process and shift events. The shift counts are kept as zeros
            // because their RefreshTime was just stamped.
            await InitAmount();
            return true;
        }

        /// <summary>
        /// UPH更新、存储记录表
        /// </summary>
        /// <param name="OKCount"></param>
        /// <param name="NGCount"></param>
        /// <returns></returns>
        public async Task ProcessUPHRecord(int OKCount, int NGCount)
        {
            var currentTime = DateTime.Now;
            // The hour key is the "yyyyMMddHH" digits followed by the configured Gradation text,
            // read as a long. Each hour and Gradation pair therefore has its own row. Gradation
            // must be digits short enough for the result to fit a long, or Convert.ToInt64 throws.
            var timeContent = Convert.ToInt64(currentTime.ToString("yyyyMMddHH") + GlobalManager.Instance.DispConfig.Work.Gradation);
            var data = await _repository.GetAsync<ProcessUPHEntity>(x => x.UPHGroup == timeContent, true);
            // The first record in an hour creates that hour's row. Later records in the same hour
            // add to it.
            if (data == null)
            {
                data = new ProcessUPHEntity
                {
                    CreationTime = currentTime,
                    UPHGroup = timeContent,
                    OKQuantity = OKCount,
                    NGQuantity = NGCount
                };
                await _repository.InsertAsync(data);
            }
            else
            {
                data.OKQuantity += OKCount;
                data.NGQuantity += NGCount;
                await _repository.UpdateAsync(data);
            }
            // Handlers receive the hour row's creation time with its accumulated OK and NG counts
            // after this call.
            OnHourUPHRefresh?.Invoke(this, Tuple.Create(data.CreationTime.Value, data.OKQuantity, data.NGQuantity));

            #region "计算班次&制程UPH"
            // The window is half-open, so a record made exactly at BatchEndTime counts toward the
            // next shift.
            if (currentTime >= BatchStartTime && currentTime < BatchEndTime) //在班次时间内，是在本班次停留阶段生产的
            {
                BatchUPH_OK += OKCount;
                BatchUPH_NG += NGCount;
            }
            else //在班次时间外，是在班次切换阶段生产的，不符合本班次要求，归计入下一班次
            {
                (BatchStartTime, BatchEndTime) = GetBatchTime(0);//恒为当前班次时间
                // Any shift counts not yet cleared are overwritten here, without a call to
                // BatchUPHsClear.
                BatchUPH_OK = OKCount;
                BatchUPH_NG = NGCount;
            }
            ProcessUPH_OK += OKCount;
            ProcessUPH_NG += NGCount;

            // The in-memory totals grow by the same amounts as the hourly row, so they stay equal
            // to the sum InitAmount would compute.
            ProcessTotal_OK += OKCount;
            ProcessTotal_NG += NGCount;

            // No counter rows exist yet. The four rows are created from the current values, and
            // InitAmount then reloads them so ProcessNums holds the stored rows for later updates.
            if (ProcessNums.Count <= 0)
            {
                await _repository.InsertManyAsync(new List<Entities.DispNumEntity>()
                {
                    new Entities.DispNumEntity()
                    {
                        // ItemName is only a display label; ItemName_en is the key every lookup in
                        // this class matches on.
                        ItemName="制程OK产量",
                        ItemName_en="ProcessUPH_OK",
                        ItemDecimal=$"{ProcessUPH_OK}",
                        RefreshTime=DateTime.Now,
                        ItemFormat="Int"
                    },
                    new Entities.DispNumEntity()
                    {
                        ItemName="制程NG产量",
                        ItemName_en="ProcessUPH_NG",
                        ItemDecimal=$"{ProcessUPH_NG}",
                        RefreshTime=DateTime.Now,
                        ItemFormat="Int"
                    },
                    new Entities.DispNumEntity()
                    {
                        ItemName="班次OK产量",
                        ItemName_en="BatchUPH_OK",
                        ItemDecimal=$"{BatchUPH_OK}",
                        RefreshTime=DateTime.Now,
                        ItemFormat="Int"
                    },
                    new Entities.DispNumEntity()
                    {
                        ItemName="班次NG产量",
                        ItemName_en="BatchUPH_NG",
                        ItemDecimal=$"{BatchUPH_NG}",
                        RefreshTime=DateTime.Now,
                        ItemFormat="Int"
                    }
                });
                await InitAmount();
            }
            else
            {
                // Each counter row's text is rewritten from the in-memory value and stamped, then
                // all rows are saved together.
                for (int i = 0; i < ProcessNums.Count; i++)
                {
                    switch (ProcessNums[i].ItemName_en)
                    {
                        case "ProcessUPH_OK":
                            ProcessNums[i].ItemDecimal = $"{ProcessUPH_OK}";
                            break;
                        case "ProcessUPH_NG":
                            ProcessNums[i].ItemDecimal = $"{ProcessUPH_NG}";
                            break;
                        case "BatchUPH_OK":
                            ProcessNums[i].ItemDecimal = $"{BatchUPH_OK}";
                            break;
                        case "BatchUPH_NG":
                            ProcessNums[i].ItemDecimal = $"{BatchUPH_NG}";
                            break;
                        default:
                            break;
                    }
                    ProcessNums[i].RefreshTime = DateTime.Now;
                }
                await _repository.UpdateManyAsync(ProcessNums);
            }

            #endregion
            // Events fire after the counters are saved. In the first-insert branch, this follows
            // the events already raised by InitAmount.
            OnBatchUPHRefresh?.Invoke(this, Tuple.Create(BatchUPH_OK, BatchUPH_NG));
            OnProcessUPHRefresh?.Invoke(this, Tuple.Create(ProcessUPH_OK, ProcessUPH_NG));
            OnProcessTotalRefresh?.Invoke(this, Tuple.Create(ProcessTotal_OK, ProcessTotal_NG));
        }

        /// <summary>
        /// 班次结束刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BatchEndRefreshTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // The start time is truncated to whole seconds the same way Item1 was, so the same
            // shift compares equal.
            DateTime currentBatchStartTime = new DateTime(BatchStartTime.Year, BatchStartTime.Month,
                BatchStartTime.Day, BatchStartTime.Hour, BatchStartTime.Minute, BatchStartTime.Second);
            // If the starts are equal, no record has moved the shift window since the timer was
            // armed, so the shift has just ended. Its counts are cleared, and the window is
            // recomputed five seconds past the end, which lands in the next shift. If
            // ProcessUPHRecord already moved the window, this step is skipped and the new shift's
            // counts are kept.
            if (currentBatchStartTime.CompareTo(BatchEndRefreshBeginTimes.Item1) == 0)
            {
                await BatchUPHsClear();
                (BatchStartTime, BatchEndTime) = GetBatchTime(0);
            }
            //更新班次刷新定时时间
            BatchEndRefreshBeginTimes = Tuple.Create(
                new DateTime(BatchStartTime.Year, BatchStartTime.Month,
                BatchStartTime.Day, BatchStartTime.Hour, BatchStartTime.Minute, BatchStartTime.Second),
                new DateTime(BatchEndTime.Year, BatchEndTime.Month,
                BatchEndTime.Day, BatchEndTime.Hour, BatchEndTime.Minute, BatchEndTime.Second));
            // The timer is stopped and restarted with the time left until the new shift end plus
            // five seconds. With defaults, firing at 19:00:05 re-arms for 07:00:05, that is
            // 43,205,000 ms.
            BatchEndRefreshTimer.Stop();
            //计算时间间隔
            BatchEndRefreshTimer.Interval = (BatchEndRefreshBeginTimes.Item2.AddSeconds(5) - DateTime.Now).TotalMilliseconds;
            BatchEndRefreshTimer.Start();
        }
    }
}
