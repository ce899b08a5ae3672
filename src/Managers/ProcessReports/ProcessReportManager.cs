/*
 * Turns production records from a SQLite process database into report tables: per-equipment counts
 * and pass percentages for each time slice, a per-unit table, and cells holding Excel formulas for
 * totals and averages. GetSegementTimes cuts the requested range into labelled slices, and each
 * label becomes a column. GetProcessReport and GetUPHReport can be called repeatedly with the same
 * pair of tables; each call appends one equipment row, and its Index fixes the sheet row its
 * formulas point at. UpdateTablesStatistics then fills in the average placeholders and appends the
 * total and average rows. Every query goes through _processfreesql, which SwitchDispDatas can
 * point at an archive file.
 */
using FreeSql;
using Garretor.Dispenser.Entities.ProcessDatas;
using Garretor.Dispenser.Entities.ProcessReports;
using Garretor.Dispenser.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Garretor.Dispenser.Managers.ProcessReports
{
    public class ProcessReportManager : IProcessReportManager
    {
        /// <summary>
        /// Database given to the constructor; SwitchDispDatas returns to it and never disposes it.
        /// </summary>
        private IFreeSql _localfreesql;
        /// <summary>
        /// Database every query reads, either the same instance as _localfreesql or an archive
        /// opened by SwitchDispDatas.
        /// </summary>
        private IFreeSql _processfreesql;

        /// <summary>
        /// 检查Process库中必须有表：生产归档、UPH归档
        /// </summary>
        /// <returns></returns>
        internal class ProcessTableEntity
        { public string name { get; set; } }
        /// <summary>
        /// Returns true only when the process database has a view named ProcessDataEntity and a
        /// table named ProcessUPHEntity; the query runs on a worker thread through Task.Run.
        /// </summary>
        public async Task<bool> CheckProcessDatabase()
        {
            return await Task.Run(() =>
            {
                bool reult = true;
                // sqlite_master lists the schema objects of a SQLite file; type and name are bound
                // as parameters, so one statement serves both checks.
                string sql = "SELECT name FROM sqlite_master WHERE type = @Type AND name = @Name";
                var dataDatabase = _processfreesql.Select<ProcessDataEntity>().WithSql(sql, new { Type = "view", Name = "ProcessDataEntity" }).ToList<ProcessTableEntity>("name");
                // Each failed lookup ANDs false into the flag, so one missing object makes the
                // whole result false.
                if (dataDatabase.Count > 0) reult &= true; else reult &= false;
                var uphDatabase = _processfreesql.Select<ProcessDataEntity>().WithSql(sql, new { Type = "table", Name = "ProcessUPHEntity" }).ToList<ProcessTableEntity>("name");
                if (uphDatabase.Count > 0) reult &= true; else reult &= false;
                return reult;
            });
        }

        /// <summary>
        /// 生产归档表获取数据
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private async Task<ProcessYieldEntity> GetProcessReportDatas(DateTime startTime, DateTime endTime)
        {
            return await Task.Run(() =>
            {
                try
                {
                    StringBuilder sql = new StringBuilder();
                    // Quantity counts the rows in the half-open window [start, end); ResultOK
                    // counts the rows whose ProcessResult differs from "1".
                    sql.Append("SELECT COUNT(ProcessId) AS Quantity,SUM(case when ProcessResult = @ProcessResult then 0 else 1 end) AS ResultOK ");
                    sql.Append("FROM ProcessDataEntity WHERE ProcessStartTime >= @StartTime AND ProcessStartTime < @EndTime");
                    var alarlogdatas = _processfreesql.Select<ProcessDataEntity>().WithSql(sql.ToString(), new { ProcessResult = "1", StartTime = startTime, EndTime = endTime })
                                            .ToList<ProcessYieldEntity>("Quantity,ResultOK");
                    // The aggregate returns one row, which First takes; any exception gives null
                    // to the caller instead.
                    return alarlogdatas.First();
                }
                catch { return null; }
            });
        }
        /// <summary>
        /// 生产归档表根据UnitId分组
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private async Task<List<ProcessUnitYieldEntity>> GetProcessReportUnitDatas(DateTime startTime, DateTime endTime)
        {
            return await Task.Run(() =>
            {
                try
                {
                    StringBuilder sql = new StringBuilder();
                    // Same counts as GetProcessReportDatas, but one row per UnitId; a failed query
                    // returns null rather than an empty list.
                    sql.Append("SELECT UnitId,COUNT(UnitId) AS Quantity,SUM(case when ProcessResult = @ProcessResult then 0 else 1 end) AS ResultOK ");
                    sql.Append("FROM ProcessDataEntity WHERE ProcessStartTime >= @StartTime AND ProcessStartTime < @EndTime ");
                    sql.Append("GROUP BY UnitId");
                    var alarlogdatas = _processfreesql.Select<ProcessDataEntity>().WithSql(sql.ToString(), new { ProcessResult = "1", StartTime = startTime, EndTime = endTime })
                                            .ToList<ProcessUnitYieldEntity>("UnitId,Quantity,ResultOK");
                    return alarlogdatas;
                }
                catch { return null; }
            });
        }
        /// <summary>
        /// 在制程归档制程表获取数据：OK数——位置2、NG数——位置3
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private async Task<ProcessYieldEntity> GetUPHReportDatas(DateTime startTime, DateTime endTime)
        {
            return await Task.Run(() =>
            {
                try
                {
                    StringBuilder sql = new StringBuilder();
                    // The UPH table already holds counts, so Quantity is the sum of OK and NG
                    // quantities, and ResultOK is the OK sum within the CreationTime window.
                    sql.Append("SELECT SUM(OKQuantity)+SUM(NGQuantity) AS Quantity,SUM(OKQuantity) AS ResultOK FROM ProcessUPHEntity ");
                    sql.Append("WHERE CreationTime >= @StartTime AND CreationTime < @EndTime");
                    var uphdatas = _processfreesql.Select<ProcessUPHEntity>().WithSql(sql.ToString(), new { StartTime = startTime, EndTime = endTime })
                                            .ToList<ProcessYieldEntity>("Quantity,ResultOK");
                    // One aggregate row is expected; exceptions become null, as in the other query
                    // helpers.
                    return uphdatas.First();
                }
                catch { return null; }
            });
        }

        /// <summary>
        /// 计算每段时间(toal/hour/day/week/month)
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="segmentType"></param>
        /// <returns></returns>
        private Dictionary<string, (DateTime, DateTime)> GetSegementTimes(DateTime startTime, DateTime endTime, ReportSegmentType segmentType)
        {
            // Maps a column label to a half-open (start, end) slice; labels must be unique,
            // because Dictionary.Add throws on a duplicate key.
            Dictionary<string, (DateTime, DateTime)> segementTimeDic = new Dictionary<string, (DateTime, DateTime)>();
            switch (segmentType)
            {
                case ReportSegmentType.Hour:
                    DateTime hsTime1 = startTime;
                    while (hsTime1 < endTime)
                    {
                        // A slice ends one hour after the start hour, at the minute set by the
                        // configured Gradation. With Gradation "30", a start at 08:20 ends at
                        // 09:30, and later slices then run 09:30 to 10:30 and so on. Labels hold
                        // only the clock time, so a range over a day repeats a label and Add
                        // throws.
                        DateTime hsTime2 = new DateTime(hsTime1.Year, hsTime1.Month, hsTime1.Day, hsTime1.Hour, int.Parse(GlobalManager.Instance.DispConfig.Work.Gradation), 0).AddHours(1);
                        segementTimeDic.Add(string.Format("{0:HH:mm}-{1:HH:mm}", hsTime1, hsTime2), (hsTime1, hsTime2));
                        hsTime1 = hsTime2;
                    }
                    // The loop's last slice can overrun endTime, so it is swapped for one ending
                    // at endTime. An empty range leaves no entries, and ElementAt(-1) then throws
                    // into the caller's catch.
                    var lastsegm = segementTimeDic.ElementAt(segementTimeDic.Count - 1);
                    if (!segementTimeDic.ContainsKey(string.Format("{0:HH:mm}-{1:HH:mm}", lastsegm.Value.Item1, endTime)))
                    {
                        segementTimeDic.Add(string.Format("{0:HH:mm}-{1:HH:mm}", lastsegm.Value.Item1, endTime), (lastsegm.Value.Item1, endTime));
                        segementTimeDic.Remove(lastsegm.Key);
                    }
                    break;
                case ReportSegmentType.Day:
                    DateTime dsTime1 = startTime;
                    while (dsTime1 < endTime)
                    {
                        // Slices end at the next midnight, so only the first slice can start part
                        // way through a day. The last one is clamped to endTime.
                        DateTime dsTime2 = new DateTime(dsTime1.Year, dsTime1.Month, dsTime1.Day, 0, 0, 0).AddDays(1);
                        if (dsTime2 > endTime) dsTime2 = endTime;
                        // The label is the slice's start date only, so a partial first or last day
                        // shares the day's label format.
                        segementTimeDic.Add(string.Format("{0:yyyy/M/d}", dsTime1), (dsTime1, dsTime2));
                        dsTime1 = dsTime2;
                    }
                    break;
                case ReportSegmentType.Week:
                    DateTime wsTime1 = startTime;
                    while (wsTime1 < endTime)
                    {
                        DateTime Time = new DateTime(wsTime1.Year, wsTime1.Month, wsTime1.Day, 0, 0, 0);
                        // Moves Time to the midnight of the next Monday: a Wednesday start adds 5
                        // days, and a Sunday start adds 1.
                        switch (wsTime1.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                Time = Time.AddDays(7);
                                break;
                            case DayOfWeek.Tuesday:
                                Time = Time.AddDays(6);
                                break;
                            case DayOfWeek.Wednesday:
                                Time = Time.AddDays(5);
                                break;
                            case DayOfWeek.Thursday:
                                Time = Time.AddDays(4);
                                break;
                            case DayOfWeek.Friday:
                                Time = Time.AddDays(3);
                                break;
                            case DayOfWeek.Saturday:
                                Time = Time.AddDays(2);
                                break;
                            case DayOfWeek.Sunday:
                                Time = Time.AddDays(1);
                                break;
                        }
                        if (Time > endTime) Time = endTime;
                        // The label shows the last day inside the slice, one day before Time, so a
                        // full week reads from Monday to Sunday.
                        segementTimeDic.Add(string.Format("{0:yyyy/M/d}-{1:yyyy/M/d}", wsTime1, Time.AddDays(-1)), (wsTime1, Time));
                        wsTime1 = Time;
                    }
                    break;
                case ReportSegmentType.Month:
                    DateTime msTime1 = startTime;
                    while (msTime1 < endTime)
                    {
                        // Each month slice keeps the day of the start. A start on day 15 runs to
                        // day 15 of the next month, and later slices follow the same pattern. The
                        // last one is clamped to endTime.
                        DateTime msTime2 = new DateTime(msTime1.Year, msTime1.Month, msTime1.Day, 0, 0, 0).AddMonths(1);
                        if (msTime2 > endTime) msTime2 = endTime;
                        // Labels show only year and month. A slice starting mid-month is labelled
                        // with the month it starts in. AddMonths clamps to the month's last day,
                        // so a start on day 31 is followed by shorter days.
                        segementTimeDic.Add(string.Format("{0:yyyy/M}", msTime1), (msTime1, msTime2));
                        msTime1 = msTime2;
                    }
                    break;
                case ReportSegmentType.NotSplite:
                    // One slice over the whole range, labelled with both ends to the minute.
                    segementTimeDic.Add(string.Format("{0:yyyy/MM/dd HH:mm}-{1:yyyy/MM/dd HH:mm}", startTime, endTime), (startTime, endTime));
                    break;
                // Any other segment type yields no slices, so the tables get only their fixed
                // columns.
                default:
                    break;
            }
            return segementTimeDic;
        }
        /// <summary>
        /// GetProcessReport数据生产归档主表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="segmentType"></param>
        /// <returns></returns>
        public async Task<(DataTable, DataTable)> GetProcessReport(DataTable productDataTable, DataTable yieldDataTable, DateTime startTime, DateTime endTime, ReportSegmentType segmentType, string EquipID, int Index)
        {
            try
            {
                // The slice labels become the column names, so every call on the same tables must
                // pass the same range and segment type; a label with no column throws, and that
                // row is not added.
                Dictionary<string, (DateTime, DateTime)> segementTimeDic = GetSegementTimes(startTime, endTime, segmentType);
                //生产和均值表添加列
                if (productDataTable.Columns.Count <= 0)
                {
                    // Columns are created only on the first call, while the tables are still
                    // empty. Later calls append rows under the same header.
                    productDataTable.Columns.Add(new DataColumn("设备编号"));
                    foreach (var timepair in segementTimeDic) { productDataTable.Columns.Add(new DataColumn(timepair.Key)); }
                    productDataTable.Columns.Add(new DataColumn("合计"));
                }
                if (yieldDataTable.Columns.Count <= 0)
                {
                    yieldDataTable.Columns.Add(new DataColumn("设备编号"));
                    foreach (var timepair in segementTimeDic) { yieldDataTable.Columns.Add(new DataColumn(timepair.Key)); }
                    yieldDataTable.Columns.Add(new DataColumn("均值"));
                }
                //生产和均值表添加行
                DataRow productrow = productDataTable.NewRow();
                DataRow yieldrow = yieldDataTable.NewRow();
                productrow["设备编号"] = EquipID;
                yieldrow["设备编号"] = EquipID;
                foreach (var timepair in segementTimeDic)
                {
                    // A failed query returns null, so reading Quantity throws into the catch below
                    // and this equipment gets no row.
                    var alarlogdatas = await GetProcessReportDatas(timepair.Value.Item1, timepair.Value.Item2);
                    productrow[timepair.Key] = alarlogdatas.Quantity;
                    // The yield cell is left empty when there is no output. Otherwise the ratio is
                    // rounded to 4 places and then scaled, so 45 good of 60 gives 0.75 and the
                    // text "75%".
                    if (alarlogdatas.Quantity > 0)
                        yieldrow[timepair.Key] = string.Format("{0}%", Math.Round((double)alarlogdatas.ResultOK / alarlogdatas.Quantity, 4) * 100);
                }
                string startcolindex = "B";
                // For 3 slices the data columns run from B to D, since column A holds the
                // equipment id.
                string endcolindex = ExcelColCharAccumulator(startcolindex, segementTimeDic.Count - 1);
                //前一表的行号+起始行号
                productrow["合计"] = "=SUM(" + startcolindex + (Index + 3).ToString() + ":" + endcolindex + (Index + 3).ToString() + ")";
                // The bracketed numbers are placeholders: the yield table's real sheet row is
                // known only once all product rows exist, and UpdateTablesStatistics then replaces
                // them.
                yieldrow["均值"] = string.Format("=AVERAGE({0}[{1}]:{2}[{3}])", startcolindex, (2 * Index) + 3, endcolindex, (2 * Index) + 3);
                // Both rows are added only after every slice succeeds, so a failure adds neither
                // row.
                productDataTable.Rows.Add(productrow);
                yieldDataTable.Rows.Add(yieldrow);
            }
            catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
            return (productDataTable, yieldDataTable);
        }
        /// <summary>
        /// GetUPHReport数据在制品归档制程表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="segmentType"></param>
        /// <returns></returns>
        public async Task<(DataTable, DataTable)> GetUPHReport(DataTable productDataTable, DataTable yieldDataTable, DateTime startTime, DateTime endTime, ReportSegmentType segmentType, string EquipID, int Index)
        {
            try
            {
                // Builds its table layout and formulas exactly as GetProcessReport does; only the
                // data source differs.
                Dictionary<string, (DateTime, DateTime)> segementTimeDic = GetSegementTimes(startTime, endTime, segmentType);
                //生产和均值表添加列
                if (productDataTable.Columns.Count <= 0)
                {
                    productDataTable.Columns.Add(new DataColumn("设备编号"));
                    foreach (var timepair in segementTimeDic) { productDataTable.Columns.Add(new DataColumn(timepair.Key)); }
                    productDataTable.Columns.Add(new DataColumn("合计"));
                }
                if (yieldDataTable.Columns.Count <= 0)
                {
                    yieldDataTable.Columns.Add(new DataColumn("设备编号"));
                    foreach (var timepair in segementTimeDic) { yieldDataTable.Columns.Add(new DataColumn(timepair.Key)); }
                    yieldDataTable.Columns.Add(new DataColumn("均值"));
                }
                //生产和均值表添加行
                DataRow productrow = productDataTable.NewRow();
                DataRow yieldrow = yieldDataTable.NewRow();
                productrow["设备编号"] = EquipID;
                yieldrow["设备编号"] = EquipID;
                foreach (var timepair in segementTimeDic)
                {
                    // Counts come from the UPH archive table, summed per slice instead of counted
                    // per record.
                    var alarlogdatas = await GetUPHReportDatas(timepair.Value.Item1, timepair.Value.Item2);
                    productrow[timepair.Key] = alarlogdatas.Quantity;
                    if (alarlogdatas.Quantity > 0)
                        yieldrow[timepair.Key] = string.Format("{0}%", Math.Round((double)alarlogdatas.ResultOK / alarlogdatas.Quantity, 4) * 100);
                }
                string startcolindex = "B";
                string endcolindex = ExcelColCharAccumulator(startcolindex, segementTimeDic.Count - 1);
                //前一表的行号+起始行号
                productrow["合计"] = "=SUM(" + startcolindex + (Index + 3).ToString() + ":" + endcolindex + (Index + 3).ToString() + ")";
                yieldrow["均值"] = string.Format("=AVERAGE({0}[{1}]:{2}[{3}])", startcolindex, (2 * Index) + 3, endcolindex, (2 * Index) + 3);
                productDataTable.Rows.Add(productrow);
                yieldDataTable.Rows.Add(yieldrow);
            }
            catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
            return (productDataTable, yieldDataTable);
        }

        /// <summary>
        /// 计算生产单元表：同一UnitID分组统计生产表
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public async Task<DataTable> GetProcessUnitReport(DateTime startTime, DateTime endTime)
        {
            // Builds a new table with one row per production unit, followed by a row of SUM
            // formulas.
            DataTable dataTable = new DataTable();
            try
            {
                //生产和均值表添加列
                dataTable.Columns.Add(new DataColumn("生产单元"));//这是个数字，自动转换为string
                dataTable.Columns.Add(new DataColumn("NG总数"));
                dataTable.Columns.Add(new DataColumn("制程产量"));
                string startcolindex = "B";
                string endcolindex = ExcelColCharAccumulator(startcolindex, dataTable.Columns.Count - 6);
                var alarlogdatas = await GetProcessReportUnitDatas(startTime, endTime);
                int index = 3;
                // If the grouped query failed, the list is null, and ForEach throws into the
                // catch, which leaves a table with columns only.
                alarlogdatas.ForEach(unitData =>
                {
                    DataRow dataRow = dataTable.NewRow();
                    // Every cell starts at 0 before the three named columns are set.
                    for (int i = 0; i < dataTable.Columns.Count; i++) { dataRow[i] = 0; }
                    dataRow["生产单元"] = unitData.UnitId;
                    // NG is the records of that unit minus the ones counted as ResultOK.
                    dataRow["NG总数"] = (unitData.Quantity - unitData.ResultOK);
                    dataRow["制程产量"] = unitData.Quantity;
                    dataTable.Rows.Add(dataRow);
                    index++;
                });
                DataRow totalrow = dataTable.NewRow();
                totalrow["生产单元"] = "合计";
                // The data rows are taken to start at sheet row 3; with 4 units, column B gets
                // =SUM(B3:B6), and the same holds for C. The count is read before the total row is
                // added.
                for (int i = 1; i < dataTable.Columns.Count; i++)
                {
                    string tempcol = ExcelColCharAccumulator(startcolindex, i - 1);
                    totalrow[i] = string.Format("=SUM({0}{1}:{2}{3})", tempcol, 3, tempcol, 3 + dataTable.Rows.Count - 1);
                }
                dataTable.Rows.Add(totalrow);
            }
            catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
            return dataTable;
        }
        /// <summary>
        /// 统计生产归档报表，完成前更新统计值
        /// </summary>
        /// <param name="productDataTable"></param>
        /// <param name="yieldDataTable"></param>
        /// <returns></returns>
        public (DataTable, DataTable) UpdateTablesStatistics(DataTable productDataTable, DataTable yieldDataTable)
        {
            try
            {
                // Product rows start at sheet row 3, so the product total row lands at count + 3,
                // and the yield rows start three rows further down. With 2 product rows,
                // productRowCount is 8.
                int productUnitRowCount = productDataTable.Rows.Count + 3;
                int productRowCount = productUnitRowCount + 3;
                //均值表的[1]更新到正确的位置
                Regex regex = new Regex(@"\[[0-9]+\]");
                for (int i = 0; i < yieldDataTable.Rows.Count; i++)
                {
                    // Every [n] placeholder in the row is replaced with its real sheet row, so the
                    // second yield row becomes =AVERAGE(B9:D9) when productRowCount is 8.
                    yieldDataTable.Rows[i]["均值"] = regex.Replace(yieldDataTable.Rows[i]["均值"].ToString(), string.Format("{0}", productRowCount + i));
                }
                //产量表更新合计
                DataRow productunitrow = productDataTable.NewRow();
                productunitrow[0] = "合计";
                // Adds a SUM over all product data rows for each column, including the per-row
                // total column. The range is read before this row is added, so the total row never
                // counts itself.
                for (int i = 1; i < productDataTable.Columns.Count; i++)
                {
                    string tempcol = ExcelColCharAccumulator("B", i - 1);
                    productunitrow[i] = string.Format("=SUM({0}{1}:{2}{3})", tempcol, 3, tempcol, 3 + productDataTable.Rows.Count - 1);
                }
                productDataTable.Rows.Add(productunitrow);
                //均值表更新
                DataRow yieldrow = yieldDataTable.NewRow();
                yieldrow[0] = "均值";
                // AVERAGE over the yield rows from productRowCount down to the last one, for each
                // column. This method must run only once, after all rows are appended.
                for (int i = 1; i < yieldDataTable.Columns.Count; i++)
                {
                    string tempcol = ExcelColCharAccumulator("B", i - 1);
                    yieldrow[i] = string.Format("=AVERAGE({0}{1}:{2}{3})", tempcol, productRowCount, tempcol, productRowCount + yieldDataTable.Rows.Count - 1);
                }
                yieldDataTable.Rows.Add(yieldrow);
            }
            catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
            return (productDataTable, yieldDataTable);
        }

        /// <summary>
        /// Passing null returns to the database given at construction; passing a file name opens
        /// that SQLite file for all later queries.
        /// </summary>
        public void SwitchDispDatas(string dbFilename = null)
        {
            // An archive opened before is released; the program's own database stays open.
            if (_processfreesql != _localfreesql) _processfreesql.Dispose();
            if (dbFilename == null)
            {
                _processfreesql = _localfreesql;
            }
            else
            {
                // The new instance is owned here and is disposed by the next switch.
                _processfreesql = GetDispRepository(dbFilename);
            }
        }
        /// <summary>
        /// Builds a FreeSql instance over the SQLite file named by dbFilename.
        /// </summary>
        private IFreeSql GetDispRepository(string dbFilename)
        {
            var freesql = new FreeSqlBuilder()
                  .UseConnectionString(FreeSql.DataType.Sqlite, $@"Data Source={dbFilename};")
                  .Build();

            return freesql;
        }

        #region "报表继续生产接口"
        /// <summary>
        /// Both fields hold the same instance at first, so SwitchDispDatas's inequality check will
        /// not dispose it.
        /// </summary>
        public ProcessReportManager(IFreeSql processfreeSql)
        {
            _localfreesql = processfreeSql;
            _processfreesql = processfreeSql;
        }
        /// <summary>
        /// 根据Excel索引编号显示Excel列
        /// </summary>
        /// <param name="letters"></param>
        /// <param name="increase"></param>
        /// <returns></returns>
        private static string ExcelColCharAccumulator(string letters, int increase)
        {
            int number = 0;
            //避免字母在一个单词里，遍历解析第几个字母，26进制33是AG，而不是BA
            for (int i = 0; i < letters.Length; i++)
            {
                // Reads the uppercase letters as a base-26 number with A as 1, so "B" is 2 and
                // "AA" is 27.
                number += ((letters[i] - 64) * (int)Math.Pow(26, letters.Length - i - 1));
            }
            number += increase;
            string text = "";
            do
            {
                // Letters have no zero digit, so a remainder of 0 becomes 'Z' and borrows one from
                // the next place. For 26 the result is "Z" and not "A" followed by a blank.
                int mod = number % 26;
                number = number / 26;
                if (mod == 0)
                {
                    char ff = 'Z';
                    text = ff + text;
                    number--;
                    continue;
                }
                char a = (char)(65 + mod - 1);
                text = a + text;
            } while (number >= 1);
            // Gives letters only for sums of 1 or more. For example, "B" plus 25 is 27, which
            // gives "AA".
            return text;
        }
        #endregion
    }
}
