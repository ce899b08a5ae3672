/*
 * Tests the output-per-hour manager. Each recorded OK/NG pair adds to the current hour's
 * ProcessUPHEntity row and to three in-memory counter pairs (batch, process and total). The batch
 * and process pairs are stored as DispNumEntity rows, and one event is raised per level. Reopening
 * a database in a new DispenserHost restores the counters: totals are recomputed from every hour
 * row, and batch counts from an earlier shift are cleared. Which shift counts as earlier is judged
 * by the BatchUPH_NG row's RefreshTime against the shift windows in the settings.
 */
using Garretor.Dispenser.Entities;
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Managers.ProcessUPHs;
using Garretor.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ProcessUPHManagerTests
    {
        /// <summary>
        /// Maps each stored counter's English name to its stored decimal text. The four counter
        /// rows fit within the 10 rows read.
        /// </summary>
        private static async Task<Dictionary<string, string>> Counters(DispenserHost host)
        {
            var (rows, _) = await host.Get<IRepository>().GetListAsync<DispNumEntity>(x => true, 0, 10);
            return rows.ToDictionary(x => x.ItemName_en, x => x.ItemDecimal);
        }

        /// <summary>
        /// Rewrites the time stamp that the manager compares against the shift window on its next
        /// start. The BatchUPH_NG row carries that stamp.
        /// </summary>
        private static async Task SetShiftRecordTime(DispenserHost host, DateTime time)
        {
            var repository = host.Get<IRepository>();
            var row = await repository.GetAsync<DispNumEntity>(x => x.ItemName_en == "BatchUPH_NG");
            row.RefreshTime = time;
            await repository.UpdateAsync(row);
        }

        [Fact]
        public async Task RecordOutput_AddsToTheHourRowAndAllCounters_StoresThemAndRaisesTheEvents()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessUPHManager>();
            var raised = new List<string>();
            manager.OnHourUPHRefresh += (s, e) => raised.Add($"hour {e.Item2}/{e.Item3}");
            manager.OnBatchUPHRefresh += (s, e) => raised.Add($"batch {e.Item1}/{e.Item2}");
            manager.OnProcessUPHRefresh += (s, e) => raised.Add($"process {e.Item1}/{e.Item2}");
            manager.OnProcessTotalRefresh += (s, e) => raised.Add($"total {e.Item1}/{e.Item2}");

            // Two calls in the same hour accumulate into one hour row: 3+2 = 5 OK and 1+0 = 1 NG.
            await manager.ProcessUPHRecord(3, 1);
            await manager.ProcessUPHRecord(2, 0);

            var hour = Assert.Single((await host.Get<IRepository>().GetListAsync<ProcessUPHEntity>(x => true, 0, 10)).Item1);
            // The hour key is the current time as yyyyMMddHH followed by 00, parsed as a long.
            Assert.Equal(long.Parse(DateTime.Now.ToString("yyyyMMddHH") + "00"), hour.UPHGroup);
            Assert.Equal((5, 1), (hour.OKQuantity, hour.NGQuantity));
            Assert.Equal((5, 1, 5, 1, 5, 1), (manager.BatchUPH_OK, manager.BatchUPH_NG, manager.ProcessUPH_OK, manager.ProcessUPH_NG, manager.ProcessTotal_OK, manager.ProcessTotal_NG));
            var counters = await Counters(host);
            Assert.Equal(new[] { "5", "1", "5", "1" }, new[] { counters["ProcessUPH_OK"], counters["ProcessUPH_NG"], counters["BatchUPH_OK"], counters["BatchUPH_NG"] });
            // Only the four events from the second call are compared, in the order raised. The
            // hour event carries OK and NG as Item2 and Item3, and the others carry them as Item1
            // and Item2.
            Assert.Equal(new[] { "hour 5/1", "batch 5/1", "process 5/1", "total 5/1" }, raised.TakeLast(4));
        }

        [Fact]
        public async Task RestoreCounters_ReadsThemBackAtStart_WithTotalsOverEveryHourRow()
        {
            string database;
            using (var first = new DispenserHost())
            {
                database = first.Database;
                await first.Get<IProcessUPHManager>().ProcessUPHRecord(2, 1);
                // Sixty extra hour rows, each with 1 OK and 2 NG. Their keys 1 to 60 stay clear of
                // the current hour's key.
                var earlierHours = Enumerable.Range(1, 60).Select(i => new ProcessUPHEntity { UPHGroup = i, OKQuantity = 1, NGQuantity = 2 });
                await first.Get<IRepository>().InsertManyAsync(earlierHours);
            }

            using var second = new DispenserHost(database);
            var manager = second.Get<IProcessUPHManager>();

            // Totals sum every hour row: 2 + 60×1 = 62 OK and 1 + 60×2 = 121 NG. The process and
            // batch pairs come back from their stored counters.
            Assert.Equal((62, 121), (manager.ProcessTotal_OK, manager.ProcessTotal_NG));
            Assert.Equal((2, 1, 2, 1), (manager.ProcessUPH_OK, manager.ProcessUPH_NG, manager.BatchUPH_OK, manager.BatchUPH_NG));
        }

        [Fact]
        public async Task RestoreCounters_ClearsShiftCountsOfAnEarlierShift_ByTheShiftWindowOfTheSettings()
        {
            // These command-line style overrides set the day shift to 00:00-23:59 and the night
            // shift to 23:59-00:00.
            var settings = new[] { "--DispConfig:Work:DayWork:StartTime=00:00", "--DispConfig:Work:DayWork:EndTime=23:59", "--DispConfig:Work:NightWork:StartTime=23:59", "--DispConfig:Work:NightWork:EndTime=00:00" };
            string database;
            using (var first = new DispenserHost())
            {
                database = first.Database;
                await first.Get<IProcessUPHManager>().ProcessUPHRecord(4, 1);
                // Dating the stored counters two days back puts them in an earlier shift at the
                // next start.
                await SetShiftRecordTime(first, DateTime.Now.AddDays(-2));
            }
            using (var earlierShift = new DispenserHost(database))
            {
                // Created at start: the stored shift counts are cleared before anything asks for the manager.
                Assert.Equal(new[] { "0", "0", "1", "4" }, (await Counters(earlierShift)).OrderBy(x => x.Key).Select(x => x.Value));
                var manager = earlierShift.Get<IProcessUPHManager>();
                // Only the batch pair is cleared, and the process pair keeps 4 OK and 1 NG.
                Assert.Equal((0, 0, 4, 1), (manager.BatchUPH_OK, manager.BatchUPH_NG, manager.ProcessUPH_OK, manager.ProcessUPH_NG));
                await manager.ProcessUPHRecord(3, 0);
                // One second past midnight today falls inside the day shift set below, so the next
                // start keeps the 3 batch OK just recorded.
                await SetShiftRecordTime(earlierShift, DateTime.Today.AddSeconds(1));
            }
            using (var sameShift = new DispenserHost(database, settings))
            {
                Assert.Equal(3, sameShift.Get<IProcessUPHManager>().BatchUPH_OK);
                // Ninety seconds before today's midnight lies in the previous day's day shift, an
                // earlier shift, so the next start clears the batch count.
                await SetShiftRecordTime(sameShift, DateTime.Today.AddSeconds(-90));
            }
            using var lastNight = new DispenserHost(database, settings);
            Assert.Equal(0, lastNight.Get<IProcessUPHManager>().BatchUPH_OK);
        }

        [Fact]
        public async Task ClearCounters_ZeroesTheNamedCountersInMemoryAndDatabase()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessUPHManager>();
            var raised = new List<string>();
            manager.OnBatchUPHRefresh += (s, e) => raised.Add($"batch {e.Item1}");
            manager.OnProcessUPHRefresh += (s, e) => raised.Add($"process {e.Item1}");
            manager.OnProcessTotalRefresh += (s, e) => raised.Add($"total {e.Item1}");
            await manager.ProcessUPHRecord(5, 2);
            // The events from recording are dropped so only those raised by the clear calls are
            // compared.
            raised.Clear();

            Assert.True(await manager.BatchUPHsClear());
            Assert.Equal((0, 5), (manager.BatchUPH_OK, manager.ProcessUPH_OK));
            // Clearing the process pair leaves the total at 5. With the earlier batch clear, all
            // four stored counters are now zero.
            Assert.True(await manager.ProcessUPHsClear());
            Assert.Equal((0, 5), (manager.ProcessUPH_OK, manager.ProcessTotal_OK));
            var counters = await Counters(host);
            Assert.Equal(new[] { "0", "0", "0", "0" }, new[] { counters["ProcessUPH_OK"], counters["ProcessUPH_NG"], counters["BatchUPH_OK"], counters["BatchUPH_NG"] });
            // Clearing the total also deletes every hour row. It raises batch and process events
            // after the total event, which the last three entries of the list show.
            Assert.True(await manager.ProcessTotalClear());

            Assert.Equal((0, 0), (manager.ProcessTotal_OK, manager.ProcessTotal_NG));
            Assert.Equal(0L, host.Sql("SELECT COUNT(*) FROM ProcessUPHEntity"));
            Assert.Equal(new[] { "batch 0", "process 0", "total 0", "batch 0", "process 0" }, raised);
        }

        [Fact]
        public async Task ShiftEndRefresh_ClearsTheShiftCounts()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessUPHManager>();
            await manager.ProcessUPHRecord(3, 1);
            // The shift-end handler is private, so it is invoked through reflection with a null
            // sender and null arguments.
            var handler = typeof(ProcessUPHManager).GetMethod("BatchEndRefreshTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance);

            handler.Invoke(manager, new object[] { null, null });

            Assert.Equal((0, 0, 3), (manager.BatchUPH_OK, manager.BatchUPH_NG, manager.ProcessUPH_OK));
            Assert.Equal("0", (await Counters(host))["BatchUPH_OK"]);
        }
    }
}
