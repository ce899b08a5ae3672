/*
 * Exercises ExcelExtension by exporting DataTables to .xls and .xlsx files in the temp folder and
 * reading them back, either through Import or by opening the workbook with NPOI directly. Formats
 * reports the number format of each written cell, and Unlocked checks that an export leaves no
 * stream open on its file. The tests pin the row counts the exports return, the sheet rows where
 * data lands, how formulas, percents, durations and digit codes are typed, and how Import names
 * its columns. The last test takes its tables from the report manager of a host started on a new
 * database.
 */
using Garretor.Dispenser.Enums;
using Garretor.Dispenser.Managers.ProcessReports;
using Garretor.Dispenser.ProcessDatas.Extensions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Garretor.Dispenser.Tests
{
    public class ExcelExtensionTests
    {
        /// <summary>
        /// Two data rows under the headers. The Sum formulas point at sheet rows 3 and 4, where the
        /// exports put the first two data rows, so B3+C3 gives 12 + 3.5 = 15.5 and SUM(B3:B4) gives
        /// 12 + 1 = 13.
        /// </summary>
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

        /// <summary>
        /// The number format of each cell of a sheet row, as "format" or "format|text" for text cells.
        /// </summary>
        private static string[] Formats(string file, int sheet, int row)
        {
            using var stream = File.OpenRead(file);
            // Only cells that exist in the row are listed. Numeric and formula cells show just
            // their format, while text cells also show their text.
            return WorkbookFactory.Create(stream).GetSheetAt(sheet).GetRow(row).Cells
                .Select(x => x.CellStyle.GetDataFormatString() + (x.CellType == CellType.String ? "|" + x.StringCellValue : "")).ToArray();
        }

        /// <summary>
        /// True when no stream is left open on the file.
        /// </summary>
        private static bool Unlocked(string file)
        {
            try
            {
                // FileShare.None throws an IOException while any other stream holds the file.
                // OpenOrCreate lets the check pass even when no file was written.
                using var stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ExportThenImport_RoundTripsTextNumbersAndEvaluatedFormulas(string extension)
        {
            string file = DispenserHost.NewFile(extension);

            // Four rows are written: the two data rows and the two rows above them.
            Assert.Equal(4, ExcelExtension.Export(file, Table("Output"), "Sheet"));
            var table = ExcelExtension.Import(file, 0);

            Assert.Equal("Sheet", table.TableName);
            // Formula cells come back as their computed values, 15.5 and 13, and every cell comes
            // back as text.
            Assert.Equal(new object[] { "U1", "12", "3.5", "15.5" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "U2", "1", "0", "13" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public void Import_PlacesEachCellUnderItsHeader_WhateverTheHeaderCells()
        {
            string file = DispenserHost.NewFile(".xlsx");
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("S");
            var header = sheet.CreateRow(0);
            header.CreateCell(1).SetCellValue("Unit");
            header.CreateCell(2).SetCellValue(2026);
            header.CreateCell(4).SetCellValue("Note");
            var row = sheet.CreateRow(1);
            row.CreateCell(1).SetCellValue("U1");
            row.CreateCell(2).SetCellValue(5);
            row.CreateCell(4).SetCellValue("a \"b\"");
            using (var stream = File.Create(file))
            {
                workbook.Write(stream);
            }

            // Import without a sheet index gives every sheet, and its first table must match the
            // indexed call.
            foreach (var table in new[] { ExcelExtension.Import(file, 0), ExcelExtension.Import(file)[0] })
            {
                // The columns start at the first header cell, column 1. The numeric header 2026
                // becomes its text, and the gap at column 3 takes DataTable's default name
                // Column1.
                Assert.Equal(new[] { "Unit", "2026", "Column1", "Note" }, table.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
                // The missing cell under Column1 is DBNull, and the double quotes around b are
                // dropped.
                Assert.Equal(new object[] { "U1", "5", System.DBNull.Value, "a b" }, table.Rows[0].ItemArray);
            }
        }

        [Fact]
        public void Export_KeepsEachCellsFormat_AndCodesAsText()
        {
            var table = Table("Alarms");
            table.Rows.Add("007", "1:12:00:00", "50%", "=B3");
            table.Rows.Add("12345678901234567", "n/a", "7", "=C3");
            string single = DispenserHost.NewFile(".xlsx");
            string stacked = DispenserHost.NewFile(".xlsx");
            string sheets = DispenserHost.NewFile(".xls");

            Assert.Equal(6, ExcelExtension.Export(single, table));
            Assert.Equal(7, ExcelExtension.ExportMultiTableInSingleSheet(stacked, "", table));
            Assert.Equal(7, ExcelExtension.ExportMultiTableInMultiSheet(sheets, new Dictionary<string, DataTable[]> { { "A", new[] { table } } }));

            // Row 1 holds the headers, so data starts at row 2, and the two added rows land on
            // rows 4 and 5.
            Assert.Equal(new[] { "General|Unit", "General|OK", "General|NG", "General|Sum" }, Formats(single, 0, 1));
            // The leading zero of 007 survives as text. 1:12:00:00 is stored as a number shown as
            // days, hours, minutes and seconds. In this single-table export, 50% stays text and
            // the formula keeps General.
            Assert.Equal(new[] { "General|007", "dd:hh:mm:ss", "General|50%", "General" }, Formats(single, 0, 4));
            // Seventeen digits exceed 2^53, past which a double cannot hold every integer, so the
            // code is expected to stay text; 7 becomes a number.
            Assert.Equal(new[] { "General|12345678901234567", "General|n/a", "General", "General" }, Formats(single, 0, 5));
            foreach (var file in new[] { stacked, sheets })
            {
                // Both multi-table exports store 50% as a number formatted 0.00%, and the formula
                // in that row takes the same format.
                Assert.Equal(new[] { "General|007", "dd:hh:mm:ss", "0.00%", "0.00%" }, Formats(file, 0, 4));
            }
        }

        [Fact]
        public void Export_ThousandsOfCellsToAnXlsFile_AndFailuresLeaveTheFileClosed()
        {
            var table = Table("Output");
            // 1500 rows plus the two from Table make 1502 rows of four cells, about 6000 cells,
            // more than the roughly 4000 cell styles an .xls workbook can hold.
            for (int i = 0; i < 1500; i++)
            {
                table.Rows.Add($"U{i}", $"{i}", "0", "1");
            }
            var broken = Table("Output");
            // =SUM( is an unfinished formula, so each export of this table is expected to fail.
            broken.Rows.Add("U3", "1", "0", "=SUM(");
            string[] files = { DispenserHost.NewFile(".txt"), DispenserHost.NewFile(".xlsx"), DispenserHost.NewFile(".xls") };

            // 1505 is the 1502 data rows plus three, the same three extra rows as the 7 returned
            // for four rows in the format test.
            Assert.Equal(1505, ExcelExtension.ExportMultiTableInMultiSheet(DispenserHost.NewFile(".xls"), new Dictionary<string, DataTable[]> { { "A", new[] { table } } }));
            // Each failing export must return -1 and leave its file free to be opened exclusively.
            Assert.Equal((-1, true), (ExcelExtension.Export(files[0], broken), Unlocked(files[0])));
            Assert.Equal((-1, true), (ExcelExtension.ExportMultiTableInSingleSheet(files[1], "", broken), Unlocked(files[1])));
            Assert.Equal((-1, true), (ExcelExtension.ExportMultiTableInMultiSheet(files[2], new Dictionary<string, DataTable[]> { { "A", new[] { broken } } }), Unlocked(files[2])));
        }

        [Fact]
        public async Task ExportMultiTable_WritesTheReportTablesWithPercents_AndOneSheetPerKey()
        {
            using var host = new DispenserHost();
            var manager = host.Get<IProcessReportManager>();
            // The test adds no rows to the host's database, so the first report row for E1 holds
            // only zeros.
            var (product, yield) = await manager.GetProcessReport(new DataTable("Product"), new DataTable(), new System.DateTime(2026, 12, 1), new System.DateTime(2026, 12, 3), ReportSegmentType.Day, "E1", 0);
            manager.UpdateTablesStatistics(product, yield);
            // The 87.5% written into the yield table comes back below as the number 0.875, that is
            // 87.5 / 100.
            yield.Rows[0][1] = "87.5%";
            string single = DispenserHost.NewFile(".xlsx");
            string multi = DispenserHost.NewFile(".xls");

            Assert.Equal(9, ExcelExtension.ExportMultiTableInSingleSheet(single, "Report", product, yield));
            Assert.Equal(13, ExcelExtension.ExportMultiTableInMultiSheet(multi, new Dictionary<string, DataTable[]> { { "A", new[] { Table("Output") } }, { "B", new[] { Table(""), Table("") } } }));
            // An export to a .txt file is expected to give -1.
            Assert.Equal(-1, ExcelExtension.ExportMultiTableInSingleSheet(DispenserHost.NewFile(".txt"), "Report", product));

            var report = ExcelExtension.Import(single, 0);
            Assert.Equal(new object[] { "E1", "0", "0", "0" }, report.Rows[0].ItemArray);
            Assert.Equal("0.875", report.Rows[4][1]);
            var sheets = ExcelExtension.Import(multi);
            // The sheets take the dictionary's keys as their names, in order. Sheet A's second row
            // is U2, whose SUM formula gives 13.
            Assert.Equal(new[] { "A", "B" }, new[] { sheets[0].TableName, sheets[1].TableName });
            Assert.Equal("13", sheets[0].Rows[1][3]);
        }
    }
}
