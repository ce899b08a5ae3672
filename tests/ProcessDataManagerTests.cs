/*
 * Exercises the process-data manager against a fresh database per test, which DispenserHost
 * creates and disposes. The tests cover recording a process start and end, storing and updating
 * rows, paging reads, deleting rows from any weekday table, and the timed purge. Rows written
 * through the manager land in the table whose name ends in DispenserHost.Today, and host.Sql
 * inspects that table directly. The ProcessDataEntity view is queried where rows from several
 * weekday tables are counted together.
 */
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Enums;
using Garretor.Dispenser.Managers.ProcessDatas;
using Garretor.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ProcessDataManagerTests
    {
        /// <summary>
        /// Builds an unsaved row with a start time of now, so the manager assigns Id and later
        /// steps set result and end time.
        /// </summary>
        private static ProcessDataEntity Record(string processId, string unitId)
        {
            return new ProcessDataEntity { ProcessId = processId, UnitId = unitId, ProcessStartTime = DateTime.Now };
        }

        [Fact]
        public async Task TrackProcess_StartThenEndFillsOneRowOfTodaysTable_AndAnUnknownEndChangesNothing()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessDataManager>();

            await manager.ProcessStart("P1", "U1");
            await manager.ProcessEnd("P1", ProcessResultType.NG);
            // P2 was never started, so this end must neither add a row nor touch the P1 row, which
            // the single-row assert below checks.
            await manager.ProcessEnd("P2", ProcessResultType.OK);

            var row = Assert.Single(await manager.GetListAsync(0));
            Assert.Equal(("P1", "U1", ProcessResultType.NG), (row.ProcessId, row.UnitId, row.ProcessResult));
            Assert.NotNull(row.ProcessStartTime);
            Assert.True(row.ProcessEndTime >= row.ProcessStartTime);
            // The raw count confirms that the NG result reached today's weekday table stored as
            // the value 1, not only that it shows through the manager.
            Assert.Equal(1L, host.Sql($"SELECT COUNT(*) FROM ProcessDataEntity{DispenserHost.Today} WHERE ProcessResult = 1"));
        }

        [Fact]
        public async Task StoreRecords_InsertsAndUpdatesLandInTodaysTable()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessDataManager>();

            await manager.InsertAsync(Record("P1", "U1"));
            await manager.InsertManyAsync(new List<ProcessDataEntity> { Record("P2", "U2"), Record("P3", "U3") });
            var first = await manager.GetAsync(x => x.ProcessId == "P1");
            first.ProcessResult = ProcessResultType.OK;
            await manager.UpdateAsync(first);
            var others = (await manager.GetListAsync(0)).Where(x => x.ProcessId != "P1").ToList();
            others.ForEach(x => x.UnitId = "U9");
            await manager.UpdateManyAsync(others);

            Assert.Equal(3L, host.Sql($"SELECT COUNT(*) FROM ProcessDataEntity{DispenserHost.Today}"));
            Assert.Equal(ProcessResultType.OK, (await manager.GetAsync(first.Id)).ProcessResult);
            Assert.Equal(2L, await manager.GetCountAsync(x => x.UnitId == "U9"));
        }

        [Fact]
        public async Task ReadRecords_PagesNewestFirstWithTheTotalCount()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessDataManager>();
            for (int i = 1; i <= 5; i++)
            {
                await manager.InsertAsync(Record($"P{i}", i % 2 == 0 ? "even" : "odd"));
            }

            // Newest first, the five rows are P5, P4, P3, P2, P1, so page index 1 of size 2 skips
            // P5 and P4 and yields P3, P2. The count still covers all five rows.
            var (page, count) = await manager.GetListAndCountAsync(1, 2);
            // The odd filter keeps P1, P3 and P5. Ordered by descending Id, page 0 of size 2 is
            // P5, P3, while the count reports all three matches.
            var (odd, oddCount) = await manager.GetListAndCountAsync(x => x.UnitId == "odd", order => order.OrderByDescending(x => x.Id), 0, 2);

            Assert.Equal(new[] { "P3", "P2" }, page.Select(x => x.ProcessId));
            Assert.Equal(5L, count);
            Assert.Equal(new[] { "P5", "P3" }, odd.Select(x => x.ProcessId));
            Assert.Equal(3L, oddCount);
            // Page 2 of size 2 starts after four rows, so only P1 remains.
            Assert.Equal("P1", Assert.Single(await manager.GetListAsync(2, 2)).ProcessId);
        }

        [Fact]
        public async Task DeleteRecords_RemovesThemFromWhicheverWeekdayTableHoldsThem()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessDataManager>();
            var repository = host.Get<IRepository>();
            var monday = new ProcessDataEntity1 { ProcessId = "monday" };
            var sunday = new ProcessDataEntity7 { ProcessId = "sunday" };
            // These rows go straight into the Monday and Sunday tables through the repository, so
            // the deletes below must find them by Id wherever they are stored.
            await repository.InsertAsync(monday);
            await repository.InsertAsync(sunday);
            await manager.InsertManyAsync(new List<ProcessDataEntity> { Record("today", "U1"), Record("kept", "U1") });
            var today = await manager.GetAsync(x => x.ProcessId == "today");

            await manager.DeleteAsync(monday.Id);
            await manager.DeleteManyAsync(new List<long> { sunday.Id, today.Id });

            Assert.Equal("kept", Assert.Single(await manager.GetListAsync(0)).ProcessId);
        }

        [Fact]
        public async Task WeeklyPurge_EmptiesTomorrowsTableOfRowsCreatedBeforeTheCutoff_OnlyAtMinutes10To20()
        {
            using var host = new DispenserHost();
            var manager = host.Get<ProcessDataManager>();
            // Weekday numbers run 1 to 7, so the next day wraps around: 3 gives 4, and 7 gives 1.
            int tomorrow = DispenserHost.Today % 7 + 1;
            var old = DateTime.Now.AddDays(-8);
            // Tomorrow's table gets one row created eight days ago and one created now. Today's
            // old row must survive because only tomorrow's table is purged.
            host.Sql($"INSERT INTO ProcessDataEntity{tomorrow} (Id, CreationTime, ProcessId) VALUES (1, @p0, 'old'), (2, @p1, 'new')", old, DateTime.Now);
            host.Sql($"INSERT INTO ProcessDataEntity{DispenserHost.Today} (Id, CreationTime, ProcessId) VALUES (3, @p0, 'today')", old);
            // The purge lives in a private timer handler, so the test calls it through reflection
            // with a null sender and null arguments instead of waiting for the timer.
            var handler = typeof(ProcessDataManager).GetMethod("_timer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance);

            // The minute is read before the call so the expected outcome follows the time the
            // handler saw. The old row goes only when that minute lies from 10 to 20 inclusive.
            int minute = DateTime.Now.Minute;
            handler.Invoke(manager, new object[] { null, null });

            bool inWindow = minute >= 10 && minute <= 20;
            Assert.Equal(inWindow ? 0L : 1L, host.Sql("SELECT COUNT(*) FROM ProcessDataEntity WHERE ProcessId = 'old'"));
            Assert.Equal(2L, host.Sql("SELECT COUNT(*) FROM ProcessDataEntity WHERE ProcessId IN ('new', 'today')"));
        }
    }
}
