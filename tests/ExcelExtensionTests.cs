using Garretor.Dispenser.Enums;
using Garretor.Dispenser.Managers.ProcessReports;
using Garretor.Dispenser.ProcessDatas.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ExcelExtensionTests
    {
        private static DataTable Table(string name)
        {
            var table = new DataTable(name);
            table.Columns.Add("Unit");
            table.Columns.Add("OK");
            table.Columns.Add("NG");
            table.Columns.Add("Sum");
            table.Rows.Add("U1", "12", "3.5", "=B3+C3");
            table.Rows.Add("U2", "1", "0", "=SUM(B3:B4)");
            return table;
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ExportThenImport_RoundTripsTextNumbersAndEvaluatedFormulas(string extension)
        {
            string file = DispenserHost.NewFile(extension);

            Assert.Equal(4, ExcelExtension.Export(file, Table("Output"), "Sheet"));
            var table = ExcelExtension.Import(file, 0);

            Assert.Equal("Sheet", table.TableName);
            Assert.Equal(new object[] { "U1", "12", "3.5", "15.5" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "U2", "1", "0", "13" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public async Task ExportMultiTable_WritesTheReportTablesWithPercents_AndOneSheetPerKey()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessReportManager>();
            var (product, yield) = await manager.GetProcessReport(new DataTable("Product"), new DataTable(), new System.DateTime(2026, 12, 1), new System.DateTime(2026, 12, 3), ReportSegmentType.Day, "E1", 0);
            manager.UpdateTablesStatistics(product, yield);
            yield.Rows[0][1] = "87.5%";
            string single = DispenserHost.NewFile(".xlsx");
            string multi = DispenserHost.NewFile(".xls");

            Assert.Equal(9, ExcelExtension.ExportMultiTableInSingleSheet(single, "Report", product, yield));
            Assert.Equal(13, ExcelExtension.ExportMultiTableInMultiSheet(multi, new Dictionary<string, DataTable[]> { { "A", new[] { Table("Output") } }, { "B", new[] { Table(""), Table("") } } }));
            Assert.Equal(-1, ExcelExtension.ExportMultiTableInSingleSheet(DispenserHost.NewFile(".txt"), "Report", product));

            var report = ExcelExtension.Import(single, 0);
            Assert.Equal(new object[] { "E1", "0", "0", "0" }, report.Rows[0].ItemArray);
            Assert.Equal("0.875", report.Rows[4][1]);
            var sheets = ExcelExtension.Import(multi);
            Assert.Equal(new[] { "A", "B" }, new[] { sheets[0].TableName, sheets[1].TableName });
            Assert.Equal("13", sheets[0].Rows[1][3]);
        }
    }
}
