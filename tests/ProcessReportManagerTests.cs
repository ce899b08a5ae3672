/*
 * Checks the DataTables the report manager builds from process rows and hourly output rows stored
 * through DispenserHost services. Each GetProcessReport or GetUPHReport call adds one row per
 * equipment label to a product table and a yield table. Its last argument picks the sheet row that
 * the row's formulas address: 0 gives row 3, and 1 gives row 4. UpdateTablesStatistics then
 * appends the total and average rows. SwitchDispDatas points later reads at another database file
 * until it is called again with no argument.
 */
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Enums;
using Garretor.Dispenser.Managers.ProcessDatas;
using Garretor.Dispenser.Managers.ProcessReports;
using Garretor.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ProcessReportManagerTests
    {
        /// <summary>
        /// A fixed day. Record times below are hour offsets from its midnight, so offsets past 24
        /// fall on the following day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 9);

        private static async Task AddRecords(DispenserHost host, params (string unitId, double hours, ProcessResultType result)[] records)
        {
            await host.Get<IProcessDataManager>().InsertManyAsync(records.Select(r => new ProcessDataEntity { ProcessId = "P", UnitId = r.unitId, ProcessStartTime = Day.AddHours(r.hours), ProcessResult = r.result }).ToList());
        }

        private static IEnumerable<string> Columns(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(x => x.ColumnName);
        }

        [Fact]
        public async Task CheckDatabase_TrueForTheProgramsDatabase_FalseWithoutTheViewAndTable()
        {
            using var host = new DispenserHost();
            using var tables = new DispenserHost();
            // This database keeps its tables but swaps the ProcessDataEntity view for a plain
            // table, and the check must still fail on it.
            tables.Sql("DROP VIEW ProcessDataEntity; CREATE TABLE ProcessDataEntity (Id INTEGER)");
            var manager = host.Get<IProcessReportManager>();

            Assert.True(await manager.CheckProcessDatabase());
            // A new database path without the schema must also make the check false.
            manager.SwitchDispDatas(DispenserHost.NewFile(".db"));
            Assert.False(await manager.CheckProcessDatabase());
            manager.SwitchDispDatas(tables.Database);
            Assert.False(await manager.CheckProcessDatabase());
        }

        [Fact]
        public async Task ProcessReport_CountsAndYieldsPerHourSlice_WithFormulasAndStatistics()
        {
            using var host = new DispenserHost();
            // Records fall at 8:15, 8:45, 9:30 and 10:45. The last lies past the 10:30 end and is
            // not counted.
            await AddRecords(host, ("U1", 8.25, ProcessResultType.OK), ("U1", 8.75, ProcessResultType.NG), ("U2", 9.5, ProcessResultType.OK), ("U2", 10.75, ProcessResultType.OK));
            var manager = host.Get<IProcessReportManager>();
            var product = new DataTable();
            var yield = new DataTable();

            // The first and last hourly slices are clipped to the range, giving 08:10-09:00,
            // 09:00-10:00 and 10:00-10:30.
            await manager.GetProcessReport(product, yield, Day.AddHours(8).AddMinutes(10), Day.AddHours(10).AddMinutes(30), ReportSegmentType.Hour, "E1", 0);
            await manager.GetProcessReport(product, yield, Day.AddHours(8).AddMinutes(10), Day.AddHours(10).AddMinutes(30), ReportSegmentType.Hour, "E2", 1);
            manager.UpdateTablesStatistics(product, yield);

            Assert.Equal(new[] { "设备编号", "08:10-09:00", "09:00-10:00", "10:00-10:30", "合计" }, Columns(product));
            Assert.Equal(new object[] { "E1", "2", "1", "0", "=SUM(B3:D3)" }, product.Rows[0].ItemArray);
            Assert.Equal("=SUM(B4:D4)", product.Rows[1]["合计"]);
            Assert.Equal(new object[] { "合计", "=SUM(B3:B4)", "=SUM(C3:C4)", "=SUM(D3:D4)", "=SUM(E3:E4)" }, product.Rows[2].ItemArray);
            // Yield is OK over all records in a slice: 1 of 2 gives 50% and 1 of 1 gives 100%. A
            // slice with no records stays DBNull rather than 0%. After the statistics call, the
            // yield formulas address rows 8 and 9.
            Assert.Equal(new object[] { "E1", "50%", "100%", DBNull.Value, "=AVERAGE(B8:D8)" }, yield.Rows[0].ItemArray);
            Assert.Equal("=AVERAGE(B9:D9)", yield.Rows[1]["均值"]);
            Assert.Equal(new object[] { "均值", "=AVERAGE(B8:B9)", "=AVERAGE(C8:C9)", "=AVERAGE(D8:D9)", "=AVERAGE(E8:E9)" }, yield.Rows[2].ItemArray);
        }

        [Theory]
        [InlineData(ReportSegmentType.Day, "2026-12-01 06:00", "2026-12-03 12:00", "2026/12/1|2026/12/2|2026/12/3")]
        [InlineData(ReportSegmentType.Week, "2026-12-09 06:00", "2026-12-20 00:00", "2026/12/9-2026/12/13|2026/12/14-2026/12/19")]
        [InlineData(ReportSegmentType.Month, "2026-01-15 00:00", "2026-03-20 00:00", "2026/1|2026/2|2026/3")]
        [InlineData(ReportSegmentType.NotSplite, "2026-12-01 06:00", "2026-12-03 12:00", "2026/12/01 06:00-2026/12/03 12:00")]
        public async Task ProcessReport_SlicesTheRangeBySegmentType(ReportSegmentType segmentType, string start, string end, string labels)
        {
            using var host = new DispenserHost();
            var product = new DataTable();

            await host.Get<IProcessReportManager>().GetProcessReport(product, new DataTable(), DateTime.Parse(start), DateTime.Parse(end), segmentType, "E1", 0);

            // Skipping the equipment column and the closing total column leaves only the slice
            // labels. Week slices are clipped at the range start, and month slices cover each
            // month the range touches.
            Assert.Equal(labels.Split('|'), Columns(product).Skip(1).SkipLast(1));
        }

        [Fact]
        public async Task ProcessReport_FormulaColumnsGoPastZ()
        {
            using var host = new DispenserHost();
            var product = new DataTable();
            var yield = new DataTable();

            // Day slices from the first to the last day of the month, end exclusive, give 30
            // columns, B through AE, so the column letters must carry past Z.
            await host.Get<IProcessReportManager>().GetProcessReport(product, yield, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), ReportSegmentType.Day, "E1", 0);

            Assert.Equal("=SUM(B3:AE3)", product.Rows[0]["合计"]);
            // Without UpdateTablesStatistics the yield formula keeps its bracketed row form. In
            // the hourly test the statistics call turned that form into a plain sheet row.
            Assert.Equal("=AVERAGE(B[3]:AE[3])", yield.Rows[0]["均值"]);
        }

        [Fact]
        public async Task UPHReport_CountsAndYieldsFromTheHourlyOutputRows()
        {
            using var host = new DispenserHost();
            await host.Get<IRepository>().InsertManyAsync(new[]
            {
                new ProcessUPHEntity { CreationTime = Day.AddHours(8), UPHGroup = 2026120908, OKQuantity = 9, NGQuantity = 1 },
                new ProcessUPHEntity { CreationTime = Day.AddHours(9), UPHGroup = 2026120909, OKQuantity = 3, NGQuantity = 1 },
                new ProcessUPHEntity { CreationTime = Day.AddDays(1), UPHGroup = 2026121000, OKQuantity = 5, NGQuantity = 5 }
            });
            var product = new DataTable();
            var yield = new DataTable();

            await host.Get<IProcessReportManager>().GetUPHReport(product, yield, Day, Day.AddDays(3), ReportSegmentType.Day, "E1", 0);

            // Quantity per day is OK plus NG: 9+1+3+1 = 14 on the first day, 5+5 = 10 on the
            // second, and 0 on the third.
            Assert.Equal(new object[] { "E1", "14", "10", "0", "=SUM(B3:D3)" }, product.Rows[0].ItemArray);
            // Yield is 12/14 = 85.71% rounded to two decimals, then 5/10 = 50%, and the empty day
            // stays DBNull.
            Assert.Equal(new object[] { "E1", "85.71%", "50%", DBNull.Value, "=AVERAGE(B[3]:D[3])" }, yield.Rows[0].ItemArray);
        }

        [Fact]
        public async Task UnitReport_OneRowPerUnitWithNGAndQuantity_AndATotalsRow()
        {
            using var host = new DispenserHost();
            // The hour-30 record falls on the next day, outside the one-day range, so U2 counts
            // only its OK record.
            await AddRecords(host, ("U1", 8, ProcessResultType.OK), ("U1", 9, ProcessResultType.NG), ("U2", 10, ProcessResultType.OK), ("U2", 30, ProcessResultType.NG));

            var table = await host.Get<IProcessReportManager>().GetProcessUnitReport(Day, Day.AddDays(1));

            // Each unit row lists the NG count and then the total quantity. A totals row follows
            // that sums sheet rows 3 to 4.
            Assert.Equal(new[] { "U1|1|2", "U2|0|1", "合计|=SUM(B3:B4)|=SUM(C3:C4)" }, table.Rows.Cast<DataRow>().Select(x => string.Join("|", x.ItemArray)));
        }

        [Fact]
        public async Task SwitchDatabase_ReportsReadTheArchiveUntilSwitchedBack()
        {
            using var archive = new DispenserHost();
            await AddRecords(archive, ("A1", 8, ProcessResultType.OK));
            using var host = new DispenserHost();
            var manager = host.Get<IProcessReportManager>();

            manager.SwitchDispDatas(archive.Database);
            var fromArchive = await manager.GetProcessUnitReport(Day, Day.AddDays(1));
            // With no argument the manager returns to the host's own database, which has no
            // process rows, so only the totals row remains.
            manager.SwitchDispDatas();
            var fromOwn = await manager.GetProcessUnitReport(Day, Day.AddDays(1));

            Assert.Equal("A1", fromArchive.Rows[0]["生产单元"]);
            Assert.Equal("合计", Assert.Single(fromOwn.Rows.Cast<DataRow>())["生产单元"]);
        }
    }
}
