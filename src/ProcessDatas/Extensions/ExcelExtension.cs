/*
 * Moves data between Excel files and DataTables through NPOI. Both Import methods open the file,
 * pick an XSSF or HSSF workbook by whether the name contains .xlsx or .xls, find the header row
 * below a merged title on top, and copy each later row into a table of string columns, evaluating
 * formulas. The three Export methods build the workbook in memory: an optional merged title row, a
 * header row, and data whose text becomes number, formula, duration or, in the multi-table
 * methods, percent cells. Only then is the file created. IOExceptions reach the caller, and other
 * failures give null or -1.
 */
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Garretor.Dispenser.ProcessDatas.Extensions
{
    public static class ExcelExtension
    {

        /// <summary>
        /// ExcelFileToDatatable
        /// 需引用NPOI.dll
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        public static DataTable Import(string fileName, int sheetIndex)
        {
            // Reads the sheet at the zero-based sheetIndex into a DataTable named after it, with
            // one column per header cell and one row per non-null sheet row below the header. A
            // missing file or other IOException is rethrown. Any other failure returns null after
            // a Debug.WriteLine. Such failures include a name with neither extension, an index
            // with no sheet, or a sheet with no row where the header should be.
            try
            {
                //读取文档
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // Stays null when the name contains neither extension, and the first use of
                    // the workbook then throws a NullReferenceException that the general catch
                    // turns into null.
                    IWorkbook workbook = null;
                    IFormulaEvaluator evaluator = null;
                    //自动识别格式
                    if (fileName.IndexOf(".xlsx") > 0) // 2007版本
                    {
                        // The .xlsx test has to come first, because a name that contains .xlsx
                        // also contains .xls. IndexOf > 0 matches the text anywhere after the
                        // first character, so report.xlsx.bak opens as XSSF. The match is
                        // case-sensitive, so report.XLSX matches neither test.
                        workbook = new XSSFWorkbook(fs);
                        // The evaluator is tied to this workbook and is used below only for cells
                        // whose type is Formula.
                        evaluator = new XSSFFormulaEvaluator(workbook);
                    }

                    else if (fileName.IndexOf(".xls") > 0) // 2003版本
                    {
                        workbook = new HSSFWorkbook(fs);
                        evaluator = new HSSFFormulaEvaluator(workbook);
                    }

                    // Columns are added without a type, so every column of the table holds
                    // strings.
                    DataTable dt = new DataTable();
                    //获取sheet
                    ISheet sheet = workbook.GetSheetAt(sheetIndex);
                    dt.TableName = sheet.SheetName;
                    //检查有没有标题
                    if (sheet != null)
                    {
                        // Header row index. It stays 0 unless the merged region at index 0 starts
                        // on the first row; that region is then taken as a title and the header is
                        // the row after it. A title merged over rows 0 and 1 puts the header on
                        // row 2 and data from row 3. No other merged region is examined. If no row
                        // exists at the header index, GetRow returns null, reading LastCellNum
                        // throws, and the call returns null.
                        int rowstart = 0;

                        if (sheet.NumMergedRegions > 0)
                        {
                            var merge = sheet.GetMergedRegion(0);
                            if (merge.FirstRow <= 0)
                            {
                                rowstart = merge.LastRow + 1;
                            }

                        }


                        //获取标题列
                        var headerrow = sheet.GetRow(rowstart++);

                        //一行最后一个方格的编号 即总的列数
                        int cellCount = headerrow.LastCellNum;
                        //没有数据的单元格都会为NULL

                        for (int col = headerrow.FirstCellNum; col < cellCount; col++)
                        {

                            // Header cells are read from FirstCellNum up to LastCellNum, which
                            // NPOI gives as one past the last cell, so a header in columns B to D
                            // gives three table columns.
                            ICell cell = headerrow.GetCell(col);
                            // A missing header cell still takes a column, named Column1, Column2
                            // and so on, so every sheet column keeps its place in the table.
                            if (cell == null)
                            {
                                dt.Columns.Add();
                                continue;
                            }
                            // A numeric header cell, such as a year, is read as its text.
                            string cellvalue = cell.CellType == CellType.Numeric ? cell.ToString() : cell.StringCellValue;
                            if (cellvalue == null) continue;
                            // An empty header text gets a default ColumnN name when added. Two
                            // header cells with the same text make Columns.Add throw a
                            // DuplicateNameException, so the whole import returns null.
                            DataColumn datacolumn = new DataColumn(cellvalue);
                            dt.Columns.Add(datacolumn);

                        }




                        //最后一行的标号
                        int rowCount = sheet.LastRowNum;

                        // rowstart has already moved past the header by the post-increment, and
                        // LastRowNum is the index of the last row itself, hence the <= bound.
                        for (int i = rowstart; i <= rowCount; ++i)
                        {
                            IRow row = sheet.GetRow(i);
                            if (row == null) continue; //没有数据的行默认为null
                            // Fields not written below stay DBNull. That covers missing cells,
                            // cells whose text trims to empty, and formulas that evaluate to
                            // neither a number nor a string.
                            DataRow datarow = dt.NewRow();


                            // Sheet column j goes to table column j less the header's first
                            // column; cells left of the header are not read.
                            for (int j = Math.Max(row.FirstCellNum, headerrow.FirstCellNum); j < cellCount; j++)
                            {
                                if (row.GetCell(j) != null && row.GetCell(j).ToString().Trim() != string.Empty)
                                {
                                    //检查是否公式 公式则运算
                                    if (row.GetCell(j).CellType == CellType.Formula)
                                    {
                                        // Evaluate returns the computed value and leaves the cell
                                        // as it is. Boolean and error results match neither branch
                                        // below and leave the field DBNull.
                                        var evacell = evaluator.Evaluate(row.GetCell(j));


                                        if (evacell.CellType == CellType.Numeric)
                                        {
                                            datarow[j - headerrow.FirstCellNum] = evacell.NumberValue;
                                        }
                                        else if (evacell.CellType == CellType.String)
                                        {
                                            // Double quotes are removed.
                                            datarow[j - headerrow.FirstCellNum] = evacell.StringValue.Replace("\"", string.Empty);
                                        }
                                    }
                                    else datarow[j - headerrow.FirstCellNum] = row.GetCell(j).ToString().Replace("\"", string.Empty); //同理，没有数据的单元格都默认是null
                                }

                            }
                            // A row is added even when every field stayed DBNull, so a sheet row
                            // whose cells are all blank still gives an empty table row.
                            dt.Rows.Add(datarow);
                        }
                    }
                    return dt;
                }
            }
            catch (IOException e)
            {
                // IOExceptions, including a missing file or one held open elsewhere, go to the
                // caller; every other exception ends in the null result below.
                throw e;
            }
            catch (Exception e)
            {
                // Debug.WriteLine is compiled only into builds that define DEBUG, so other builds
                // write nothing here.
                Debug.WriteLine("Exception: " + e.Message);
                return null;
            }

        }

        /// <summary>
        /// ExcelFileToDatatable
        /// 需引用NPOI.dll
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static List<DataTable> Import(string fileName)
        {
            // Reads every sheet, in workbook order, into its own DataTable, with the same header
            // and row rules as the single-sheet Import. The list is returned only after the last
            // sheet, so an error on any sheet discards the tables already read and the call
            // returns null. An IOException is rethrown.
            List<DataTable> lstdt = new List<DataTable>();
            try
            {
                //读取文档
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // Chosen by the same extension tests as the single-sheet Import. A name with
                    // neither extension leaves this null, so NumberOfSheets throws and the call
                    // returns null.
                    IWorkbook workbook = null;
                    IFormulaEvaluator evaluator = null;
                    //自动识别格式
                    if (fileName.IndexOf(".xlsx") > 0) // 2007版本
                    {
                        workbook = new XSSFWorkbook(fs);
                        evaluator = new XSSFFormulaEvaluator(workbook);
                    }

                    else if (fileName.IndexOf(".xls") > 0) // 2003版本
                    {
                        workbook = new HSSFWorkbook(fs);
                        evaluator = new HSSFFormulaEvaluator(workbook);
                    }




                    // Each sheet gets a fresh table, header search and row start; only the
                    // workbook and the evaluator are shared across sheets.
                    for (int sheetIndex = 0; sheetIndex < workbook.NumberOfSheets; sheetIndex++)
                    {
                        DataTable dt = new DataTable();
                        //获取sheet
                        ISheet sheet = workbook.GetSheetAt(sheetIndex);
                        dt.TableName = sheet.SheetName;
                        //检查有没有标题
                        if (sheet != null)
                        {
                            // As in the single-sheet Import, a merged region at index 0 that
                            // starts on row 0 pushes the header to the row below that region.
                            int rowstart = 0;
                            if (sheet.NumMergedRegions > 0)
                            {
                                var merge = sheet.GetMergedRegion(0);
                                if (merge.FirstRow <= 0)
                                {
                                    rowstart = merge.LastRow + 1;
                                }

                            }

                            //获取标题列
                            var headerrow = sheet.GetRow(rowstart++);

                            //一行最后一个方格的编号 即总的列数
                            int cellCount = headerrow.LastCellNum;
                            //没有数据的单元格都会为NULL

                            for (int col = headerrow.FirstCellNum; col < cellCount; col++)
                            {

                                ICell cell = headerrow.GetCell(col);
                                if (cell == null)
                                {
                                    dt.Columns.Add();
                                    continue;
                                }
                                string cellvalue = cell.CellType == CellType.Numeric ? cell.ToString() : cell.StringCellValue;
                                if (cellvalue == null) continue;
                                DataColumn datacolumn = new DataColumn(cellvalue);
                                dt.Columns.Add(datacolumn);
                            }




                            //最后一行的标号
                            int rowCount = sheet.LastRowNum;

                            // A sheet with a header row and nothing below it gives a table that
                            // has columns and no rows.
                            for (int i = rowstart; i <= rowCount; ++i)
                            {
                                IRow row = sheet.GetRow(i);
                                if (row == null) continue; //没有数据的行默认为null
                                DataRow datarow = dt.NewRow();


                                // With the header starting in column B (index 1), a value in sheet
                                // column D (index 3) goes to table column 2, and anything in
                                // column A is ignored.
                                for (int j = Math.Max(row.FirstCellNum, headerrow.FirstCellNum); j < cellCount; j++)
                                {
                                    if (row.GetCell(j) != null && row.GetCell(j).ToString().Trim() != string.Empty)
                                    {
                                        //检查是否公式 公式则运算
                                        if (row.GetCell(j).CellType == CellType.Formula)
                                        {
                                            var evacell = evaluator.Evaluate(row.GetCell(j));


                                            if (evacell.CellType == CellType.Numeric)
                                            {
                                                datarow[j - headerrow.FirstCellNum] = evacell.NumberValue;
                                            }
                                            else if (evacell.CellType == CellType.String)
                                            {
                                                // Text results lose every double quote, as plain
                                                // cells do in the else branch.
                                                datarow[j - headerrow.FirstCellNum] = evacell.StringValue.Replace("\"", string.Empty);
                                            }
                                        }
                                        else datarow[j - headerrow.FirstCellNum] = row.GetCell(j).ToString().Replace("\"", string.Empty); //同理，没有数据的单元格都默认是null
                                    }

                                }
                                dt.Rows.Add(datarow);
                            }
                        }

                        // Tables are added in the loop order, so list index n matches sheet index
                        // n.
                        lstdt.Add(dt);
                    }

                    return lstdt;
                }
            }
            catch (IOException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception: " + e.Message);
                return null;
            }

        }

        /// <summary>
        /// Datat to Excel File
        /// </summary>
        /// <param name="data">數據源</param>
        /// <param name="fileName">excel file name 必須包含路徑名</param>
        /// <param name="sheettitle"></param>
        /// <returns>如果成功 返回excel 存在的行數。如果失敗返回-1</returns>
        public static int Export(string fileName, DataTable data, string sheettitle = "")
        {

            // Writes one DataTable to a new workbook with a single sheet named sheettitle, or
            // NPOI's default name when that is blank. The rows are a title when TableName is set,
            // then the header, then the data. The return value counts all of them: a titled table
            // of 3 rows returns 5, an untitled one 4. An unknown extension returns -1 before any
            // file is opened. An IOException is rethrown; any other failure returns -1.
            int i = 0;
            int j = 0;
            var rowcount = 0;

            // Chosen by the same extension tests as Import, with .xlsx checked first because such
            // a name also contains .xls.
            IWorkbook workbook = null;
            ISheet sheet = null;

            //检查使用的Excel格式
            if (fileName.IndexOf(".xlsx") > 0) // 2007版本
                workbook = new XSSFWorkbook();
            else if (fileName.IndexOf(".xls") > 0)
                workbook = new HSSFWorkbook();

            try
            {

                //创建文件
                if (workbook != null)
                {
                    if (string.IsNullOrWhiteSpace(sheettitle))
                        sheet = workbook.CreateSheet();
                    else
                        sheet = workbook.CreateSheet(sheettitle);

                }
                else
                {
                    // Returned before any file is opened, so an existing file of that name is left
                    // as it is.
                    return -1;
                }

                //创建样式----begin
                var style = workbook.CreateCellStyle();

                // This one style object is shared by every title, header and data cell but the
                // durations, which take a copy of it with the duration format.
                style.Alignment = HorizontalAlignment.Center;
                style.WrapText = true;
                // GetFormat on this object returns the index of a format string, adding the format
                // to the workbook on first use.
                IDataFormat format = workbook.CreateDataFormat();
                // Cloned after the alignment and wrapping are set, so duration cells keep both and
                // differ from the shared style only in number format.
                var timespanStyle = workbook.CreateCellStyle();
                timespanStyle.CloneStyleFrom(style);

                //创建样式----end



                //载入 title
                if (!string.IsNullOrWhiteSpace(data.TableName))
                {

                    // The title takes row 0, and its region is merged from column 0 to the table's
                    // last column.
                    var title = sheet.CreateRow(rowcount++);

                    CellRangeAddress region = new CellRangeAddress(0, 0, 0, data.Columns.Count - 1);
                    sheet.AddMergedRegion(region);

                    // The text goes into the first cell, the one the merged area displays.
                    title.CreateCell(0).SetCellValue(data.TableName);
                    title.GetCell(0).CellStyle = style;

                }



                //載入標題
                var headrow = sheet.CreateRow(rowcount++);

                // Header widths are set before data widths, and the widths below only ever grow,
                // so each column ends up as wide as its longest header or value.
                for (i = 0; i < data.Columns.Count; i++)
                {

                    headrow.CreateCell(i).SetCellValue(data.Columns[i].ColumnName);
                    headrow.GetCell(i).CellStyle = style;
                    //set column auto size
                    int bytecount = Encoding.Default.GetBytes(data.Columns[i].ColumnName).Length;
                    // Widths are in 1/256 of a character, and one character is allowed per byte of
                    // the text in Encoding.Default: "Yield" needs 5 * 256 = 1280. Where that
                    // encoding is UTF-8, a CJK character counts as three. NPOI refuses widths
                    // above 255 characters, so text longer than 255 bytes makes the export return
                    // -1.
                    double columnWidth = sheet.GetColumnWidth(i);
                    if (columnWidth < bytecount * 256)
                    {
                        sheet.SetColumnWidth(i, bytecount * 256);
                    }
                }


                //載入數據
                for (i = 0; i < data.Rows.Count; i++)
                {
                    // rowcount is the next free row, after the title and header, so with a title
                    // the first data row is row 2.
                    var row = sheet.CreateRow(rowcount);
                    for (j = 0; j < data.Columns.Count; j++)
                    {
                        var cell = row.CreateCell(j);
                        cell.CellStyle = style;

                        // Matches unsigned integers of up to 15 digits and decimals such as "12" or
                        // "3.5", without leading zeros. Signs, exponents, codes such as "007" and
                        // longer digit strings fall through to the string branch.
                        bool isInt = Regex.IsMatch(data.Rows[i][j].ToString(), "(^(0|[1-9][0-9]{0,14})$)|(^((0|[1-9][0-9]*)[.][0-9]*)$)");
                        bool isformula = data.Rows[i][j].ToString().StartsWith("=");

                        // Matches four colon-separated digit groups, such as "1:02:03:04", that
                        // TimeSpan reads as days:hours:minutes:seconds.
                        bool isTimesapn = Regex.IsMatch(data.Rows[i][j].ToString(), @"(^[0-9]*)[:]([0-9]*)[:]([0-9]*)[:]([0-9]*)$") && TimeSpan.TryParse(data.Rows[i][j].ToString(), out _);

                        // The order of the branches sets the priority: number, then formula, then
                        // duration, then text. A DBNull field has empty ToString text, matches no
                        // test and is written as an empty string cell.
                        if (isInt)
                        {
                            cell.SetCellType(CellType.Numeric);
                            cell.SetCellValue(Convert.ToDouble(data.Rows[i][j]));
                        }
                        else if (isformula)
                        {
                            cell.SetCellType(CellType.Formula);
                            string formula = data.Rows[i][j].ToString();
                            // The leading = is dropped because SetCellFormula takes the formula
                            // text without it, so "=SUM(A1:A3)" is stored as SUM(A1:A3). Text NPOI
                            // cannot parse as a formula throws, and the call returns -1.
                            cell.SetCellFormula(formula.Substring(1));
                        }
                        else if (isTimesapn)
                        {
                            var ts = TimeSpan.Parse(data.Rows[i][j].ToString());
                            cell.SetCellType(CellType.Numeric);
                            // Excel holds durations as fractions of a day, so the total seconds
                            // are divided by 86400. "0:12:00:00" becomes 43200 / 86400 = 0.5, and
                            // "1:02:03:04" (93784 seconds) becomes about 1.0855.
                            cell.SetCellValue(ts.TotalSeconds / 24 / 60 / 60);
                            // Every duration cell sets the same format string, so all of them
                            // share this one style object.
                            timespanStyle.DataFormat = format.GetFormat("dd:hh:mm:ss");
                            cell.CellStyle = timespanStyle;
                        }

                        else
                        {
                            cell.SetCellType(CellType.String);
                            cell.SetCellValue(data.Rows[i][j].ToString());
                        }

                        //set column auto size
                        int bytecount = Encoding.Default.GetBytes(data.Rows[i][j].ToString()).Length;
                        // Sizing uses the field's text even for numbers and formulas, so a formula
                        // column is as wide as its formula text.
                        double columnWidth = sheet.GetColumnWidth(j);
                        if (columnWidth < bytecount * 256)
                        {
                            sheet.SetColumnWidth(j, bytecount * 256);
                        }


                    }

                    // Has the same effect as rowcount++: the pre-incremented value is assigned
                    // back to rowcount.
                    rowcount = ++rowcount;

                }


                //轉入數據流
                // The file is created or truncated only once the workbook is built.
                using FileStream myFs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                workbook.Write(myFs, true);
                myFs.Close();
                // Counts every row written, the title and header included, not only the data rows.
                return rowcount;//return rows values.
            }
            catch (IOException e)
            {
                // Errors from opening or writing the file, such as a file held open elsewhere, go
                // to the caller instead of giving -1.
                throw e;
            }

            catch (Exception e)
            {
                Debug.WriteLine("Exception: " + e.Message);
                return -1;
            }

        }


        /// <summary>
        /// 多個datatable 存于同一張 sheet中
        /// </summary>
        /// <param name="datatables"></param>
        /// <param name="fileName"></param>
        /// <param name="title"></param>
        /// <returns>成功:excel行數 失敗-1</returns>
        public static int ExportMultiTableInSingleSheet(string fileName, string title = "", params DataTable[] datatables)
        {

            // Stacks several tables on one sheet, named title or given NPOI's default name when
            // that is blank. Each table gets an optional merged title row, a header row, its data
            // rows and one blank separator row, and rowcount runs on from table to table. Two
            // titled tables of 2 and 3 rows return (1+1+2+1) + (1+1+3+1) = 11. With no tables, an
            // empty sheet is written and 0 is returned.
            int i = 0;
            int j = 0;
            int rowcount = 0;

            IWorkbook workbook = null;
            ISheet sheet = null;

            //检查使用的Excel格式
            if (fileName.IndexOf(".xlsx") > 0) // 2007版本
                workbook = new XSSFWorkbook();
            else if (fileName.IndexOf(".xls") > 0)
                workbook = new HSSFWorkbook();


            try
            {

                //创建文件
                if (workbook != null)
                {
                    if (string.IsNullOrWhiteSpace(title))
                        sheet = workbook.CreateSheet();
                    else
                        sheet = workbook.CreateSheet(title);

                }
                else
                {
                    return -1;
                }



                // Styles are created afresh for each table, so a format one table sets on style1
                // does not carry into the next.
                foreach (DataTable data in datatables)
                {



                    //创建样式----begin
                    var style = workbook.CreateCellStyle();

                    style.Alignment = HorizontalAlignment.Center;
                    // Thin borders on all four sides, so title, header, number and text cells are
                    // boxed, unlike in the single-table Export.
                    style.BorderLeft = style.BorderRight = style.BorderTop = style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    style.WrapText = true;



                    // style1 is shared by the formula cells of this table and takes the format of
                    // the last percent or duration value; those values keep a copy of their own.
                    var style1 = workbook.CreateCellStyle();
                    // Left and right are set to None and top and bottom keep the default, so
                    // style1 draws no border. Formula cells and the blank separator row therefore
                    // appear unboxed.
                    style1.BorderRight = style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.None;
                    IDataFormat format = workbook.CreateDataFormat();
                    var percentStyle = workbook.CreateCellStyle();
                    // Cloned from style1 before it gets any format, so percent and duration cells
                    // also start with no borders and default alignment.
                    percentStyle.CloneStyleFrom(style1);
                    var timespanStyle = workbook.CreateCellStyle();
                    timespanStyle.CloneStyleFrom(style1);


                    //创建样式----end



                    //載入 title
                    if (!string.IsNullOrWhiteSpace(data.TableName))
                    {

                        // The title goes on the current row, so a later table's title comes
                        // straight after the previous table's blank row.
                        var title_ = sheet.CreateRow(rowcount);

                        CellRangeAddress region = new CellRangeAddress(rowcount, rowcount, 0, data.Columns.Count - 1);  //合併行
                        sheet.AddMergedRegion(region);

                        title_.CreateCell(0).SetCellValue(data.TableName);
                        title_.GetCell(0).CellStyle = style;

                        // Only the first cell of a merged area carries the title style, so the
                        // border around the whole area is drawn on the region. HSSF sheets use
                        // SetEnclosedBorderOfRegion, and XSSF sheets set each edge through
                        // RegionUtil.
                        if (sheet as HSSFSheet != null)
                        {
                            ((HSSFSheet)sheet)?.SetEnclosedBorderOfRegion(region, BorderStyle.Thin, NPOI.HSSF.Util.HSSFColor.Black.Index);
                        }
                        else if (sheet as XSSFSheet != null)
                        {
                            RegionUtil.SetBorderTop((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                            RegionUtil.SetBorderBottom((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                            RegionUtil.SetBorderLeft((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                            RegionUtil.SetBorderRight((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);

                        }



                        // Advanced only here, so an untitled table starts directly with its header
                        // row.
                        rowcount++;
                    }



                    //載入標題
                    var headrow = sheet.CreateRow(rowcount++);

                    for (i = 0; i < data.Columns.Count; i++)
                    {

                        headrow.CreateCell(i).SetCellValue(data.Columns[i].ColumnName);
                        headrow.GetCell(i).CellStyle = style;

                        //set column auto size
                        int bytecount = Encoding.Default.GetBytes(data.Columns[i].ColumnName).Length + 1;
                        // One byte of padding is added, so "Yield" gets 6 * 256 = 1536 units.
                        // Columns are shared by every table on the sheet, so each column keeps the
                        // widest value of any table.
                        double columnWidth = sheet.GetColumnWidth(i);
                        if (columnWidth < bytecount * 256)
                        {
                            sheet.SetColumnWidth(i, bytecount * 256);
                        }
                    }



                    //載入數據
                    for (i = 0; i < data.Rows.Count; i++)
                    {
                        var row = sheet.CreateRow(rowcount);
                        for (j = 0; j < data.Columns.Count; j++)
                        {
                            var cell = row.CreateCell(j);

                            bool isInt = Regex.IsMatch(data.Rows[i][j].ToString(), "(^(0|[1-9][0-9]{0,14})$)|(^((0|[1-9][0-9]*)[.][0-9]*)$)");
                            // A percent is digits, optional decimal parts and a trailing %. It is
                            // tested after isInt, so "12" stays a plain number while "12.5%" is
                            // written as 0.125 with the 0.00% format and shown as 12.50%.
                            bool isPercent = Regex.IsMatch(data.Rows[i][j].ToString(), @"^([0-9]{1,}([.][0-9]+)*[%])$");
                            bool isformula = data.Rows[i][j].ToString().StartsWith("=");

                            bool isTimesapn = Regex.IsMatch(data.Rows[i][j].ToString(), @"(^[0-9]*):([0-9]*):([0-9]*):([0-9]*)$") && TimeSpan.TryParse(data.Rows[i][j].ToString(), out _);

                            if (isInt)
                            {
                                cell.SetCellType(CellType.Numeric);
                                cell.SetCellValue(Convert.ToDouble(data.Rows[i][j]));
                                cell.CellStyle = style;
                            }
                            else if (isPercent)
                            {
                                cell.SetCellType(CellType.Numeric);
                                string percent = data.Rows[i][j].ToString().TrimEnd('%');
                                cell.SetCellValue(Convert.ToDouble(percent) / 100);
                                // GetFormat returns the workbook's existing index for a format
                                // string it already holds, so creating an IDataFormat for each
                                // cell still leaves one entry for "0.00%".
                                IDataFormat dataformat = workbook.CreateDataFormat();
                                style1.DataFormat = percentStyle.DataFormat = dataformat.GetFormat("0.00%");
                                cell.CellStyle = percentStyle;
                            }
                            else if (isformula)
                            {
                                cell.SetCellType(CellType.Formula);
                                string formula = data.Rows[i][j].ToString();
                                cell.SetCellFormula(formula.Substring(1));
                                cell.CellStyle = style1;
                            }
                            else if (isTimesapn)
                            {
                                var ts = TimeSpan.Parse(data.Rows[i][j].ToString());
                                cell.SetCellType(CellType.Numeric);
                                cell.SetCellValue(ts.TotalSeconds / 24 / 60 / 60);
                                IDataFormat dataformat = workbook.CreateDataFormat();
                                style1.DataFormat = timespanStyle.DataFormat = dataformat.GetFormat("dd:hh:mm:ss");
                                cell.CellStyle = timespanStyle;
                            }
                            else
                            {
                                cell.SetCellType(CellType.String);
                                cell.SetCellValue(data.Rows[i][j].ToString());
                                cell.CellStyle = style;
                            }

                            //set column auto size
                            int bytecount = Encoding.Default.GetBytes(data.Rows[i][j].ToString()).Length + 1;
                            double columnWidth = sheet.GetColumnWidth(j);
                            if (columnWidth < bytecount * 256)
                            {
                                sheet.SetColumnWidth(j, bytecount * 256);
                            }


                        }

                        rowcount = ++rowcount;

                    }

                    //空一行
                    var brow = sheet.CreateRow(rowcount++);
                    // The separator row spans only this table's columns and advances rowcount, so
                    // the returned count includes one blank row per table.
                    for (j = 0; j < data.Columns.Count; j++)
                    {
                        brow.CreateCell(j).SetBlank();
                        brow.GetCell(j).CellStyle = style1;
                    }
                }//end each table



                //轉入數據流
                // The file is created or truncated only once the workbook is built.
                using FileStream myFs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                workbook.Write(myFs, true);
                myFs.Close();
                // Includes the title, header and blank separator rows of every table, not only the
                // data rows.
                return rowcount;//return rows values.
            }
            catch (IOException e)
            {
                // As in Export, errors from opening or writing the file go to the caller.
                throw e;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception: " + e.Message);
                return -1;
            }

        }


        /// <summary>
        /// 多個datatable 存于不同的sheet,
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="datasheets">Dictionary&lt;string(sheetname),DataTable[]&gt;一個sheet可以有多個datatable</param>
        /// <returns>成功:Excel總行數,失敗：-1</returns>
        public static int ExportMultiTableInMultiSheet(string fileName, Dictionary<string, DataTable[]> datasheets)
        {
            // Writes each dictionary entry as a sheet, named by its key or given NPOI's default
            // name when the key is blank, in the dictionary's enumeration order. Each sheet stacks
            // its tables as ExportMultiTableInSingleSheet does, starting again at row 0. The
            // return value adds up the rows of all sheets, so sheets of 6 and 4 rows return 10. An
            // IOException is rethrown; any other failure returns -1.
            int i, j;
            int rowcount = 0;
            // Running total across sheets; rowcount holds only the rows of the sheet being built.
            int totalrows = 0;

            IWorkbook workbook = null;


            //检查使用的Excel格式
            if (fileName.IndexOf(".xlsx") > 0) // 2007版本
                workbook = new XSSFWorkbook();
            else if (fileName.IndexOf(".xls") > 0)
                workbook = new HSSFWorkbook();

            try
            {


                foreach (KeyValuePair<string, DataTable[]> sheet_datatbles in datasheets)
                {
                    //每個 sheet 從0行開始
                    rowcount = 0;
                    //新創建sheet
                    ISheet sheet = null;
                    // Checked inside the loop. With an unknown extension and at least one entry
                    // this returns -1. With no entries the null workbook fails at Write, and the
                    // general catch also returns -1.
                    if (workbook != null)
                    {
                        if (string.IsNullOrWhiteSpace(sheet_datatbles.Key))
                            sheet = workbook.CreateSheet();
                        else

                            sheet = workbook.CreateSheet(sheet_datatbles.Key);

                    }
                    else
                    {
                        return -1;
                    }


                    // Every call creates a new style: one for the title, header, number and text
                    // cells of the sheet, and those of each table below.
                    Func<ICellStyle> cellStyle = new Func<ICellStyle>(() =>
                    {
                        var style = workbook.CreateCellStyle();
                        style.Alignment = HorizontalAlignment.Center;
                        style.BorderLeft = style.BorderRight = style.BorderTop = style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                        style.WrapText = true;
                        return style;
                    });
                    var sheetStyle = cellStyle();


                    //處理sheet 中的每個 table
                    foreach (DataTable data in sheet_datatbles.Value)
                    {

                        //載入 title
                        if (!string.IsNullOrWhiteSpace(data.TableName))
                        {

                            // The title goes on the current row, which is 0 for the sheet's first
                            // table and the row after the previous table's blank row for later
                            // ones.
                            var title_ = sheet.CreateRow(rowcount);


                            CellRangeAddress region = new CellRangeAddress(rowcount, rowcount, 0, data.Columns.Count - 1);  //合併行
                            sheet.AddMergedRegion(region);

                            title_.CreateCell(0).SetCellValue(data.TableName);
                            title_.GetCell(0).CellStyle = sheetStyle;

                            // Drawn on the region for the same reason as in
                            // ExportMultiTableInSingleSheet: a merged area shows only the style of
                            // its first cell.
                            if (sheet as HSSFSheet != null)
                            {
                                ((HSSFSheet)sheet)?.SetEnclosedBorderOfRegion(region, BorderStyle.Thin, NPOI.HSSF.Util.HSSFColor.Black.Index);
                            }
                            else if (sheet as XSSFSheet != null)
                            {
                                RegionUtil.SetBorderTop((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                                RegionUtil.SetBorderBottom((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                                RegionUtil.SetBorderLeft((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);
                                RegionUtil.SetBorderRight((int)NPOI.SS.UserModel.BorderStyle.Thin, region, sheet);

                            }




                            rowcount++;
                        }

                        //載入標題
                        var headrow = sheet.CreateRow(rowcount++);

                        for (i = 0; i < data.Columns.Count; i++)
                        {

                            headrow.CreateCell(i).SetCellValue(data.Columns[i].ColumnName);
                            headrow.GetCell(i).CellStyle = sheetStyle;
                            //set column auto size
                            int bytecount = Encoding.Default.GetBytes(data.Columns[i].ColumnName).Length + 1;
                            // One byte of padding, and widths only grow, so a column fits the
                            // widest header or value of any table on this sheet; the next sheet
                            // starts with its own widths.
                            double columnWidth = sheet.GetColumnWidth(i);
                            if (columnWidth < bytecount * 256)
                            {
                                sheet.SetColumnWidth(i, bytecount * 256);
                            }
                        }



                        // style1 is shared by the formula cells of this table and takes the format
                        // of the last percent or duration value; those values keep a style of their
                        // own.
                        var style1 = cellStyle();
                        // Unlike in ExportMultiTableInSingleSheet, all three of these styles come
                        // from cellStyle, so formula, percent and duration cells are centered and
                        // boxed like the rest.
                        var percentStyle = cellStyle();
                        var timespanStyle = cellStyle();
                        //載入數據
                        for (i = 0; i < data.Rows.Count; i++)
                        {
                            var row = sheet.CreateRow(rowcount);
                            for (j = 0; j < data.Columns.Count; j++)
                            {
                                var cell = row.CreateCell(j);


                                bool isInt = Regex.IsMatch(data.Rows[i][j].ToString(), @"(^(0|[1-9][0-9]{0,14})$)|(^((0|[1-9][0-9]*)[.][0-9]*)$)");
                                bool isPercent = Regex.IsMatch(data.Rows[i][j].ToString(), @"^([0-9]+([.][0-9]+)*[%])$");
                                bool isformula = data.Rows[i][j].ToString().StartsWith("=");
                                bool isTimesapn = Regex.IsMatch(data.Rows[i][j].ToString(), @"(^[0-9]*):([0-9]*):([0-9]*):([0-9]*)$") && TimeSpan.TryParse(data.Rows[i][j].ToString(), out _);

                                if (isInt)
                                {

                                    cell.SetCellType(CellType.Numeric);
                                    cell.SetCellValue(Convert.ToDouble(data.Rows[i][j]));
                                    cell.CellStyle = sheetStyle;
                                }
                                else if (isPercent)
                                {
                                    cell.SetCellType(CellType.Numeric);
                                    string percent = data.Rows[i][j].ToString().TrimEnd('%');
                                    // "85%" is stored as 0.85 and shown with two decimals as
                                    // 85.00%.
                                    cell.SetCellValue(Convert.ToDouble(percent) / 100);
                                    IDataFormat dataformat = workbook.CreateDataFormat();
                                    style1.DataFormat = percentStyle.DataFormat = dataformat.GetFormat("0.00%");
                                    cell.CellStyle = percentStyle;
                                }
                                else if (isformula)
                                {
                                    cell.SetCellType(CellType.Formula);
                                    string formula = data.Rows[i][j].ToString();
                                    cell.SetCellFormula(formula.Substring(1));
                                    cell.CellStyle = style1;
                                }
                                else if (isTimesapn)
                                {
                                    var ts = TimeSpan.Parse(data.Rows[i][j].ToString());
                                    cell.SetCellType(CellType.Numeric);
                                    // "0:00:30:00" is 1800 seconds, stored as 1800 / 86400, about
                                    // 0.0208 of a day.
                                    cell.SetCellValue(ts.TotalSeconds / 24 / 60 / 60);
                                    IDataFormat dataformat = workbook.CreateDataFormat();
                                    style1.DataFormat = timespanStyle.DataFormat = dataformat.GetFormat("dd:hh:mm:ss");
                                    cell.CellStyle = timespanStyle;
                                }

                                else
                                {
                                    cell.SetCellType(CellType.String);
                                    cell.SetCellValue(data.Rows[i][j].ToString());
                                    cell.CellStyle = sheetStyle;
                                }

                                //set column auto size
                                int bytecount = Encoding.Default.GetBytes(data.Rows[i][j].ToString()).Length + 1;
                                double columnWidth = sheet.GetColumnWidth(j);
                                if (columnWidth < bytecount * 256)
                                {
                                    sheet.SetColumnWidth(j, bytecount * 256);
                                }
                            }

                            rowcount = ++rowcount;

                        }

                        //插入空白行
                        var style2 = workbook.CreateCellStyle();
                        // Each table's separator row gets its own borderless style, so it takes
                        // neither the boxed look nor any format set on style1.
                        style2.BorderLeft = style2.BorderRight = NPOI.SS.UserModel.BorderStyle.None;
                        var brow = sheet.CreateRow(rowcount++);
                        for (j = 0; j < data.Columns.Count; j++)
                        {
                            brow.CreateCell(j).SetBlank();
                            brow.GetCell(j).CellStyle = style2;
                        }

                    }//end each table

                    // Added once the sheet's last table is written, so each sheet's title, header,
                    // data and blank rows all enter the total.
                    totalrows += rowcount;
                }//end each sheet



                //轉入數據流
                // The file is created or truncated only once the workbook is built.
                using FileStream myFs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                workbook.Write(myFs, true);
                myFs.Close();
                return totalrows;//return rows values.
            }
            catch (IOException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception: " + e.Message);
                return -1;
            }

        }



    }
}
