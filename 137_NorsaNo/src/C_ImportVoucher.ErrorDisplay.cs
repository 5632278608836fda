/*
 * Reports import validation failures in one of two ways. When isShowAllErr is set, ShowTrung and
 * ShowError append groups of rows to the shared table StartUp.tbNoticErr. Each group is numbered
 * "L" plus iErr and holds a group row, a header row and one detail row per failing record.
 * Otherwise each failure list is shown at once in a modal browse dialog. formatValueErr, with
 * getNum, getStringInObject and the tbMant currency table, renders detail values.
 * ExportExcelNoticeErr copies the source workbook under an ERR_ name and passes tbNoticErr on.
 * GenCommentErrToExcel marks a worksheet's cells from that table, so the table must be filled
 * before either runs.
 */
using DalnoLio;
using System;
using System.Windows;
using LorlaNor.SM.FormBrowse;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using System.Diagnostics;
using LorlaNor;
using Infragistics.Documents.Excel;
using System.Windows.Media;
using SmErrorLib;
using LorlaNor.SM.FormBrowse1;

namespace NorsaNo
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Reports two result sets: Tables[0] lists duplicate codes, described by fields_trung, and
        /// Tables[1] lists nested codes, described by fields_long. A table that is missing or empty
        /// is skipped. Returns true only when neither table had rows, so a false result means at
        /// least one group was queued or shown.
        /// </summary>
        private static bool ShowTrung(DataSet dsResult, string fields_trung, string fields_long)
        {
            // Counts the groups reported, one for each non-empty table, whichever display path is
            // taken.
            int isValid = 0;
            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
            {
                // isShowAllErr switches between queuing rows into tbNoticErr for a later combined
                // report and opening a dialog immediately.
                if (isShowAllErr)
                {
                    // iErr is shared across calls, so each reported group gets the next label;
                    // "L3" marks every row of the third group.
                    iErr++;
                    string title = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Mã trùng từ dữ liệu Excel" : "The same code excel data";
                    string titleGrou = title;
                    if (titleGrou.StartsWith("Danh sách"))
                    {
                        titleGrou = titleGrou.Substring(9);
                        titleGrou = titleGrou.Trim();
                        titleGrou = "Ds " + titleGrou;
                    }
                    // Group row, filled positionally: tag 0, title, label, an empty cell column,
                    // and the shortened title in the fifth column (index 4).
                    StartUp.tbNoticErr.Rows.Add(0, title, "L" + iErr.ToString(), string.Empty, titleGrou);
                    string cellsErr = string.Empty;
                    DataTable tbImpStruct = StartUp.DataImpStruct.Tables[0];
                    string[] fileds = fields_trung.Split(';');
                    // Columns 0–3 are fixed and each field needs one more, so n fields need n+4
                    // columns. Example: 3 fields with 5 existing columns adds index 5 as "col4"
                    // and index 6 as "col5", keeping the name equal to "col" plus index minus one.
                    if (StartUp.tbNoticErr.Columns.Count < fileds.Length + 4)
                        for (int i = StartUp.tbNoticErr.Columns.Count; i < fileds.Length + 4; i++)
                            StartUp.tbNoticErr.Columns.Add("col" + (i-1).ToString(), typeof(string));
                    // Header row, also tag 0: col2 carries the word for "cell" and each field
                    // column carries that field's caption.
                    DataRow drErr = StartUp.tbNoticErr.NewRow();
                    drErr["tag"] = 0;
                    drErr["title"] = title;
                    drErr["col1"] = "L" + iErr.ToString();
                    drErr["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                    for (int j = 0; j < fileds.Length; j++)
                    {
                        string[] fl = fileds[j].Split(':');
                        foreach (string cpAlias in fl)
                        {
                            // A field entry is colon-separated, with the column name first. A part
                            // starting with "h=" (case and spaces ignored) supplies the caption:
                            // "ma_vt:h=Code" puts "Code" in column j+4.
                            if(cpAlias.ToLower().Replace(" ", "").StartsWith("h="))
                                drErr[j + 4] = cpAlias.Split('=')[1];
                        }
                    }
                    StartUp.tbNoticErr.Rows.Add(drErr);
                    // With cell_ex and check_fname present, each detail row gets worksheet
                    // addresses in col2, which GenCommentErrToExcel later highlights.
                    if (dsResult.Tables[0].Columns.Contains("cell_ex")
                        && dsResult.Tables[0].Columns.Contains("check_fname"))
                    {
                        foreach (DataRow drTmp in dsResult.Tables[0].Rows)
                        {
                            cellsErr = string.Empty;
                            string check_fname = drTmp["check_fname"].ToString().Trim();
                            string[] fnames = check_fname.Split(',');
                            for (int j = 0; j < fnames.Length; j++)
                            {
                                string _val = fnames[j];
                                // check_fname lists import columns separated by commas. Each is
                                // matched against the structure table's "col". The matched
                                // "header" is joined with the row's cell_ex, so header "B" and
                                // cell_ex "12" give "B12", and several names give "B12,D12".
                                DataRow drRow = tbImpStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(_val)).FirstOrDefault();
                                cellsErr += (string.IsNullOrEmpty(cellsErr) ? string.Empty : ",") + drRow["header"].ToString().Trim() + drTmp["cell_ex"].ToString().Trim();
                            }
                            DataRow dr = StartUp.tbNoticErr.NewRow();
                            dr["tag"] = 1;
                            dr["title"] = title;
                            dr["col1"] = "L" + iErr.ToString();
                            dr["col2"] = cellsErr;
                            for (int j = 0; j < fileds.Length; j++)
                            {
                                string _name = fileds[j].Split(':')[0];
                                string _type = dsResult.Tables[0].Columns[_name].DataType.Name.ToString();
                                // Values are formatted by column name and type. cellsErr is passed
                                // so formatValueErr can read the row number from the address.
                                dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(), cellsErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        // Without address columns, col2 stays empty, so these rows list values but
                        // no cells get highlighted in the workbook.
                        foreach (DataRow drTmp in dsResult.Tables[0].Rows)
                        {
                            cellsErr = string.Empty;
                            DataRow dr = StartUp.tbNoticErr.NewRow();
                            dr["tag"] = 1;
                            dr["title"] = title;
                            dr["col1"] = "L" + iErr.ToString();
                            dr["col2"] = cellsErr;
                            for (int j = 0; j < fileds.Length; j++)
                            {
                                string _name = fileds[j].Split(':')[0];
                                string _type = dsResult.Tables[0].Columns[_name].DataType.Name.ToString();
                                dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(), cellsErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(dr);
                        }
                    }
                    isValid++;
                }
                else
                {
                    // The progress window is closed first so it does not sit over the modal
                    // dialog.
                    if (StartUp.waiting != null) StartUp.waiting.Close();
                    // An extra "lan" column is appended to the field list, with its own caption,
                    // so the dialog also shows that column of the result.
                    FormBrowse frmBrw = new FormBrowse(dsResult.Tables[0].DefaultView, (fields_trung + ";lan:H=Số dòng bị trùng"));
                    frmBrw.frmBrw.Title = DalnoLio.StartupBase.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau("Danh sách mã trùng từ dữ liệu Excel") : "The same code excel data";
                    frmBrw.frmBrw.LanguageID = "NorsaNo_5";
                    frmBrw.ShowDialog();
                    isValid++;
                }
            }
            // Nested-code rows are handled like the duplicates but with fields_long. Here values
            // stay raw when no currency table is loaded.
            if (dsResult.Tables.Count > 1 && dsResult.Tables[1].Rows.Count > 0)
            {
                if (isShowAllErr)
                {
                    iErr++;
                    string title = DalnoLio.StartupBase.M_LAN.Equals("V") ? "Mã lồng nhau" : "The nested code";
                    string titleGrou = title;
                    if (titleGrou.StartsWith("Danh sách"))
                    {
                        titleGrou = titleGrou.Substring(9);
                        titleGrou = titleGrou.Trim();
                        titleGrou = "Ds " + titleGrou;
                    }
                    StartUp.tbNoticErr.Rows.Add(0, title, "L" + iErr.ToString(), string.Empty, titleGrou);
                    string cellsErr = string.Empty;
                    DataTable tbImpStruct = StartUp.DataImpStruct.Tables[0];
                    string[] fileds = fields_long.Split(';');
                    if (StartUp.tbNoticErr.Columns.Count < fileds.Length + 4)
                        for (int i = StartUp.tbNoticErr.Columns.Count; i < fileds.Length + 4; i++)
                            StartUp.tbNoticErr.Columns.Add("col" + (i - 1).ToString(), typeof(string));
                    DataRow drErr = StartUp.tbNoticErr.NewRow();
                    drErr["tag"] = 0;
                    drErr["title"] = title;
                    drErr["col1"] = "L" + iErr.ToString();
                    drErr["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                    for (int j = 0; j < fileds.Length; j++)
                    {
                        string[] fl = fileds[j].Split(':');
                        foreach (string cpAlias in fl)
                        {
                            if (cpAlias.ToLower().Replace(" ", "").StartsWith("h="))
                                drErr[j + 4] = cpAlias.Split('=')[1];
                        }
                    }
                    StartUp.tbNoticErr.Rows.Add(drErr);
                    if (dsResult.Tables[1].Columns.Contains("cell_ex")
                        && dsResult.Tables[1].Columns.Contains("check_fname"))
                    {
                        foreach (DataRow drTmp in dsResult.Tables[1].Rows)
                        {
                            cellsErr = string.Empty;
                            string check_fname = drTmp["check_fname"].ToString().Trim();
                            string[] fnames = check_fname.Split(',');
                            for (int j = 0; j < fnames.Length; j++)
                            {
                                string _val = fnames[j];
                                DataRow drRow = tbImpStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(_val)).FirstOrDefault();
                                cellsErr += (string.IsNullOrEmpty(cellsErr) ? string.Empty : ",") + drRow["header"].ToString().Trim() + drTmp["cell_ex"].ToString().Trim();
                            }
                            DataRow dr = StartUp.tbNoticErr.NewRow();
                            dr["tag"] = 1;
                            dr["title"] = title;
                            dr["col1"] = "L" + iErr.ToString();
                            dr["col2"] = cellsErr;
                            for (int j = 0; j < fileds.Length; j++)
                            {
                                string _name = fileds[j].Split(':')[0];
                                string _type = dsResult.Tables[1].Columns[_name].DataType.Name.ToString();
                                // With tbMant null the stored value is copied as is; otherwise it
                                // is formatted like the duplicate rows.
                                if (tbMant == null)
                                    dr[j + 4] = drTmp[_name];
                                else
                                    dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(), cellsErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        foreach (DataRow drTmp in dsResult.Tables[1].Rows)
                        {
                            cellsErr = string.Empty;
                            DataRow dr = StartUp.tbNoticErr.NewRow();
                            dr["tag"] = 1;
                            dr["title"] = title;
                            dr["col1"] = "L" + iErr.ToString();
                            dr["col2"] = cellsErr;
                            for (int j = 0; j < fileds.Length; j++)
                            {
                                string _name = fileds[j].Split(':')[0];
                                string _type = dsResult.Tables[1].Columns[_name].DataType.Name.ToString();
                                if (tbMant == null)
                                    dr[j + 4] = drTmp[_name];
                                else
                                    dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(), cellsErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(dr);
                        }
                    }
                    isValid++;
                }
                else
                {
                    if (StartUp.waiting != null) StartUp.waiting.Close();
                    FormBrowse frmBrw = new FormBrowse(dsResult.Tables[1].DefaultView, fields_long);
                    frmBrw.frmBrw.Title = DalnoLio.StartupBase.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau("Danh sách mã lồng nhau") : "The nested code";
                    frmBrw.frmBrw.LanguageID = "NorsaNo_6";
                    frmBrw.ShowDialog();
                    isValid++;
                }
            }
            // Any reported group makes the check fail.
            if (isValid == 0)
                return true;
            else return false;
        }
        /// <summary>
        /// Reads the stt and ma_nt columns of the named table, returning null when no result set
        /// comes back.
        /// </summary>
        private static DataTable GetTableMaNT(string tbName)
        {
            // OBJECT_ID resolves the name passed as @tbName, and sys.columns is checked for a
            // ma_nt column. Only then is a SELECT built, with schema and table wrapped in
            // QUOTENAME. An unknown table or one without ma_nt yields no result set.
            string sqlMant = "DECLARE @id INT = OBJECT_ID(@tbName) "
                + "IF EXISTS(SELECT 1 FROM sys.[columns] c WHERE c.[object_id] = @id AND c.name = 'ma_nt') "
                + "BEGIN DECLARE @sql NVARCHAR(MAX) = N'SELECT stt,ma_nt FROM ' + QUOTENAME(OBJECT_SCHEMA_NAME(@id)) + N'.' + QUOTENAME(OBJECT_NAME(@id)) EXEC (@sql) END";
            SqlCommand cmd = new SqlCommand(sqlMant);
            cmd.Parameters.AddWithValue("@tbName", (object)tbName ?? DBNull.Value);
            DataSet dsMant = DalnoLio.Sql.ExcuteReader(cmd);
            // No result set means the caller gets null, which formatValueErr treats as "no per-row
            // currency" and falls back to the default code.
            if (dsMant.Tables.Count > 0)
                return dsMant.Tables[0];
            return null;
        }
        /// <summary>
        /// Collects the digits of v up to the first comma and skips other characters. "B12,D12"
        /// gives "12", and "AB3" gives "3", which is the row number of the first cell address.
        /// </summary>
        private static string getNum(string v)
        {
            string newVal = string.Empty;
            for (int i = 0; i < v.Length; i++)
            {
                char cValue = v[i];
                if (char.IsDigit(cValue))
                {
                    newVal += cValue.ToString();
                }
                else
                {
                    if (cValue.ToString().Equals(","))
                    {
                        break;
                    }
                }
            }
            return newVal;
        }
        /// <summary>
        /// Returns the text of obj with every digit removed: "tien_nt2" becomes "tien_nt", so a
        /// suffix check is not thrown off by trailing numbers.
        /// </summary>
        private static string getStringInObject(object obj)
        {
            string newVal = string.Empty;
            string oValue = obj.ToString().Trim();
            for (int i = 0; i < oValue.Length; i++)
            {
                char cValue = oValue[i];
                if (char.IsDigit(cValue))
                {
                    continue;
                }
                else
                {
                    newVal += cValue.ToString();
                }
            }
            return newVal;
        }
        /// <summary>
        /// Renders value v of column cName, of type name cType, for an error row. c is the row's
        /// cell-address list. A row in StartUp.tbFormatEx for the column decides the format;
        /// without one, the column's type decides it. Anything not matched is returned unchanged.
        /// </summary>
        private static string formatValueErr(string cName, string cType, string v, string c)
        {
            // Empty values stay empty, including values that ShowError blanked to DBNull.
            if (string.IsNullOrEmpty(v)) return string.Empty;
            // The format table is matched by exact, case-sensitive column name.
            DataRow dr = StartUp.tbFormatEx.Select().Where(x => x["cname"].ToString().Trim().Equals(cName)).FirstOrDefault();
            if (dr != null)
            {
                string cFormat = dr["cformat"].ToString().Trim();
                if (!string.IsNullOrEmpty(cFormat))
                {
                    switch (cFormat)
                    {
                        // Dates are shown day-month-year. DateTime.Parse uses the current culture
                        // to read v.
                        case "d":
                            {
                                if (!string.IsNullOrEmpty(v))
                                {
                                    return DateTime.Parse(v).ToString("dd-MM-yyyy");
                                }
                            }
                            break;
                        case "n":
                            {
                                // TryParse leaves dv at 0 when v is not a number, so text in a
                                // numeric column shows as a formatted zero.
                                decimal dv = 0;
                                decimal.TryParse(v, out dv);
                                // The currency is looked up per Excel row. The digits of the first
                                // address ("F12,G12" gives "12") are matched to tbMant's stt.
                                string iCharInx = getNum(c);
                                DataRow drMant = null;
                                if(tbMant != null) drMant = tbMant.Select().Where(x => x["stt"].ToString().Trim().Equals(iCharInx)).FirstOrDefault();
                                // "VND" is used when there is no currency table or no row matches.
                                string ma_nt = "VND";
                                if (drMant != null)
                                    ma_nt = drMant["ma_nt"].ToString().Trim();
                                // Quantity columns use the quantity pattern whatever the currency.
                                // The pattern is spliced into a composite format, so an option of
                                // "#,##0.00" gives "{0:#,##0.00}" and 1234.5 shows as "1,234.50"
                                // under an invariant-style culture.
                                if (cName.StartsWith("so_luong") || cName.StartsWith("sl"))
                                    return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_SL + "}", dv);
                                else if (cName.StartsWith("tien")
                                   || cName.StartsWith("t_tien")
                                   || cName.StartsWith("ps")
                                   || cName.StartsWith("t_ps")
                                   || cName.StartsWith("t_tt")
                                   || cName.StartsWith("t_thue")
                                   || cName.StartsWith("du_no")
                                   || cName.StartsWith("du_co")
                                   || cName.StartsWith("lk_no")
                                   || cName.StartsWith("lk_co"))
                                {
                                    // The _NT pattern is used only when the row's currency equals
                                    // M_MA_NT0 and the column name ends in "_nt". Every other case
                                    // uses the plain amount pattern.
                                    if (DalnoLio.StartupBase.M_MA_NT0.Equals(ma_nt))
                                    {
                                        // Digits are stripped before the suffix test, so
                                        // "tien_nt2" is treated like "tien_nt".
                                        string tmp = getStringInObject(cName);
                                        if (tmp.Trim().Substring(tmp.Length - 3).ToLower().Equals("_nt"))
                                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN_NT + "}", dv);
                                        else
                                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN + "}", dv);
                                    }
                                    else
                                        return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN + "}", dv);
                                }
                                else if (cName.StartsWith("gia"))
                                {
                                    if (DalnoLio.StartupBase.M_MA_NT0.Equals(ma_nt))
                                    {
                                        string tmp = getStringInObject(cName);
                                        if (tmp.Trim().Substring(tmp.Length - 3).ToLower().Equals("_nt"))
                                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA_NT + "}", dv);
                                        else
                                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA + "}", dv);
                                    }
                                    else
                                        return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA + "}", dv);
                                }
                            }
                            break;
                        // Other format codes, and numeric columns whose prefix matches no group,
                        // fall through to the raw value.
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Without a format row, the column's .NET type name ("DateTime", "Decimal") picks
                // the same date and number rules.
                if (cType.ToLower().Equals("datetime"))
                {
                    return DateTime.Parse(v).ToString("dd-MM-yyyy");
                }
                if (cType.ToLower().Equals("decimal"))
                {
                    decimal dv = 0;
                    decimal.TryParse(v, out dv);
                    string iCharInx = getNum(c);
                    DataRow drMant = null;
                    if(tbMant != null)
                        drMant = tbMant.Select().Where(x => x["stt"].ToString().Trim().Equals(iCharInx)).FirstOrDefault();
                    string ma_nt = "VND";
                    if (drMant != null)
                        ma_nt = drMant["ma_nt"].ToString().Trim();
                    if (cName.StartsWith("so_luong") || cName.StartsWith("sl"))
                        return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_SL + "}", dv);
                    else if (cName.StartsWith("tien")
                       || cName.StartsWith("t_tien")
                       || cName.StartsWith("ps")
                       || cName.StartsWith("t_ps")
                       || cName.StartsWith("t_tt")
                       || cName.StartsWith("t_thue")
                       || cName.StartsWith("du_no")
                       || cName.StartsWith("du_co")
                       || cName.StartsWith("lk_no")
                       || cName.StartsWith("lk_co"))
                    {
                        if (DalnoLio.StartupBase.M_MA_NT0.Equals(ma_nt))
                        {
                            string tmp = getStringInObject(cName);
                            if (tmp.Trim().Substring(tmp.Length - 3).ToLower().Equals("_nt"))
                                return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN_NT + "}", dv);
                            else
                                return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN + "}", dv);
                        }
                        else
                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_TIEN + "}", dv);
                    }
                    else if (cName.StartsWith("gia"))
                    {
                        if (DalnoLio.StartupBase.M_MA_NT0.Equals(ma_nt))
                        {
                            string tmp = getStringInObject(cName);
                            if (tmp.Trim().Substring(tmp.Length - 3).ToLower().Equals("_nt"))
                                return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA_NT + "}", dv);
                            else
                                return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA + "}", dv);
                        }
                        else
                            return string.Format("{0:" + DalnoLio.Sys.Option.M_IP_GIA + "}", dv);
                    }
                }
            }
            // Reached for unmatched formats, types or prefixes: the trimmed input is returned.
            return v;
        }
        /// <summary>
        /// Reports one failure list: data holds the failing rows, fields holds the semicolon list
        /// of column entries with "h=" captions, and title is the group title. It either queues a
        /// group into tbNoticErr or shows a FormBrowse1 dialog. The way cell addresses are built
        /// depends on which marker columns data has.
        /// </summary>
        public static void ShowError(DataTable data, string fields, string title)
        {
            if (isShowAllErr)
            {
                iErr++;
                string titleGrou = title;
                // Titles starting "Danh sách" (9 characters) or "những" (5 characters) are
                // shortened for the group column: "Danh sách mã lỗi" becomes "Ds mã lỗi".
                if (titleGrou.StartsWith("Danh sách"))
                {
                    titleGrou = titleGrou.Substring(9);
                    titleGrou = titleGrou.Trim();
                    titleGrou = "Ds " + titleGrou;
                }
                else if (titleGrou.ToLower().Trim().StartsWith("những"))
                {
                    titleGrou = titleGrou.Substring(5);
                    titleGrou = titleGrou.Trim();
                    titleGrou = "Ds " + titleGrou;
                }
                StartUp.tbNoticErr.Rows.Add(0, title, "L" + iErr.ToString(), string.Empty, titleGrou);
                string cellsErr = string.Empty;
                DataTable tbImpStruct = StartUp.DataImpStruct.Tables[0];
                string[] fileds = fields.Split(';');
                if (StartUp.tbNoticErr.Columns.Count < fileds.Length + 4)
                    for (int i = StartUp.tbNoticErr.Columns.Count; i < fileds.Length + 4; i++)
                        StartUp.tbNoticErr.Columns.Add("col" + (i - 1).ToString(), typeof(string));
                DataRow drErr = StartUp.tbNoticErr.NewRow();
                drErr["tag"] = 0;
                drErr["title"] = title;
                drErr["col1"] = "L" + iErr.ToString();
                drErr["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                for (int j = 0; j < fileds.Length; j++)
                {
                    string[] fl = fileds[j].Split(':');
                    foreach (string cpAlias in fl)
                    {
                        if (cpAlias.ToLower().Replace(" ", "").StartsWith("h="))
                            drErr[j + 4] = cpAlias.Split('=')[1];
                    }
                }
                StartUp.tbNoticErr.Rows.Add(drErr);
                // First mode: check_fname names the failing columns and cell_ex gives the row, as
                // in ShowTrung. Names with no structure row are skipped here.
                if(data.Columns.Contains("cell_ex")
                    && data.Columns.Contains("check_fname"))
                {
                    foreach (DataRow drTmp in data.Rows)
                    {
                        cellsErr = string.Empty;
                        string check_fname = drTmp["check_fname"].ToString().Trim();
                        string[] fnames = check_fname.Split(',');
                        for (int j = 0; j < fnames.Length; j++)
                        {
                            string _val = fnames[j];
                            DataRow drRow = tbImpStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(_val)).FirstOrDefault();
                            // When a formulaExNum column exists, each named value is tested
                            // against it. Only cells whose test is true are addressed; the
                            // formulaExNum entry itself is never tested.
                            if (drRow != null && data.Columns.Contains("formulaExNum") && !_val.Equals("formulaExNum"))
                            {
                                // The value and formulaExNum are joined into a DataTable
                                // expression. Commas become dots first because the expression
                                // syntax uses dots: "1,5" with formulaExNum "<0" gives "1.5<0",
                                // which evaluates False, so no address is added.
                                string decExpresgion = drTmp[_val].ToString().Trim().Replace(",", ".") + drTmp["formulaExNum"].ToString();
                                object result = new DataTable().Compute(decExpresgion, null);
                                // A decimal value that parses to zero is set to DBNull.
                                // formatValueErr then shows it as empty rather than as a formatted
                                // zero.
                                if (data.Columns[_val].DataType.Name.ToLower().Equals("decimal"))
                                {
                                    decimal checktmp = 0;
                                    decimal.TryParse(drTmp[_val].ToString(),out checktmp);
                                    if (checktmp == 0) drTmp[_val] = DBNull.Value;
                                }
                                if (result != null)
                                {
                                    if (result.ToString().Trim().ToLower().Equals("true"))
                                        cellsErr += (string.IsNullOrEmpty(cellsErr) ? string.Empty : ",") + drRow["header"].ToString().Trim() + drTmp["cell_ex"].ToString().Trim();
                                }
                            }
                            else if(drRow != null)
                                cellsErr += (string.IsNullOrEmpty(cellsErr) ? string.Empty : ",") + drRow["header"].ToString().Trim() + drTmp["cell_ex"].ToString().Trim();
                        }
                        DataRow dr = StartUp.tbNoticErr.NewRow();
                        dr["tag"] = 1;
                        dr["title"] = title;
                        dr["col1"] = "L" + iErr.ToString();
                        dr["col2"] = cellsErr;
                        for (int j = 0; j < fileds.Length; j++)
                        {
                            string _name = fileds[j].Split(':')[0];
                            string _type = data.Columns[_name].DataType.Name.ToString();
                            dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(),cellsErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(dr);
                    }
                }
                else if (data.Columns.Contains("stt")
                    && data.Columns.Contains("check_tien_nhap_le"))
                {
                    foreach (DataRow drTmp in data.Rows)
                    {
                        cellsErr = string.Empty;
                        foreach (DataColumn col in data.Columns)
                        {
                            // These names, and any containing "_tmp", are never addressed even
                            // when decimal and filled.
                            if (col.ColumnName != "check_tien_nhap_le"
                                && col.ColumnName != "cell_ex"
                                && col.ColumnName != "stt"
                                && col.ColumnName != "so_ct"
                                && col.ColumnName != "tien_hd0"
                                && col.ColumnName != "Vbrowse"
                                && col.ColumnName != "Ebrowse"
                                && !col.ColumnName.Contains("_tmp")
                                && col.DataType.Name.ToLower().Equals("decimal"))
                            {
                                if (!string.IsNullOrEmpty(drTmp[col.ColumnName].ToString().Trim()))
                                {
                                    DataRow drRow = tbImpStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(col.ColumnName.ToLower())).FirstOrDefault();
                                    if (drRow != null)
                                        cellsErr += (string.IsNullOrEmpty(cellsErr) ? string.Empty : ",") + drRow["header"].ToString().Trim() + drTmp["cell_ex"].ToString().Trim();
                                }
                            }
                        }
                        DataRow dr = StartUp.tbNoticErr.NewRow();
                        dr["tag"] = 1;
                        dr["title"] = title;
                        dr["col1"] = "L" + iErr.ToString();
                        dr["col2"] = cellsErr;
                        for (int j = 0; j < fileds.Length; j++)
                        {
                            string _name = fileds[j].Split(':')[0];
                            string _type = data.Columns[_name].DataType.Name.ToString();
                            dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(),cellsErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(dr);
                    }
                }
                else
                {
                    // Third mode: no marker columns exist, so col2 stays empty and the rows are
                    // listed without cell highlighting.
                    foreach (DataRow drTmp in data.Rows)
                    {
                        cellsErr = string.Empty;
                        DataRow dr = StartUp.tbNoticErr.NewRow();
                        dr["tag"] = 1;
                        dr["title"] = title;
                        dr["col1"] = "L" + iErr.ToString();
                        dr["col2"] = cellsErr;
                        for (int j = 0; j < fileds.Length; j++)
                        {
                            string _name = fileds[j].Split(':')[0];
                            string _type = data.Columns[_name].DataType.Name.ToString();
                            dr[j + 4] = formatValueErr(_name, _type, drTmp[_name].ToString().Trim(),cellsErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(dr);
                    }
                }
            }
            else
            {
                // Immediate display, used when the errors are not being collected.
                if (StartUp.waiting != null) StartUp.waiting.Close();
                FormBrowse1 frmBrw = new FormBrowse1(data.DefaultView, fields);
                frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(title);
                frmBrw.frmBrw.LanguageID = "NorsaNo_4";
                frmBrw.ShowDialog();
            }
        }
        /// <summary>
        /// Returns a text from StartUp.dtImexMessage for the pair ma_imex and stt. Language "V"
        /// reads "field" or "title"; any other language reads "field2" or "title2". The first
        /// matching row is used, so at least one must exist.
        /// </summary>
        public static string GetImexMessage(string M_LAN, string ma_imex, string stt, int flag)
        {
            string output = string.Empty;
            // Single quotes are doubled because the values go inside quoted literals of a
            // DataTable filter expression.
            DataRow[] tmp = StartUp.dtImexMessage.Select(string.Format("ma_imex = '{0}' and stt = '{1}'", ma_imex.Trim().Replace("'", "''"), stt.Trim().Replace("'", "''")));
            if (M_LAN.Equals("V"))
            {
                // flag 0 selects the field text; any other flag selects the title.
                if (flag == 0)
                    output = tmp[0]["field"].ToString().Trim();
                else
                    output = tmp[0]["title"].ToString().Trim();
            }
            else
            {
                if (flag == 0)
                    output = tmp[0]["field2"].ToString().Trim();
                else
                    output = tmp[0]["title2"].ToString().Trim();
            }
            return output;
        }
        /// <summary>
        /// Builds the error workbook. info[0] is the source path and info[1] a second path whose
        /// file name is also matched. The source is copied next to itself with an "ERR_" prefix,
        /// and the copy is annotated from tbNoticErr. Paths are split on backslashes only.
        /// </summary>
        private static void ExportExcelNoticeErr(string[] info)
        {
            if (info.Length > 0)
            {
                string currPath = info[0];
                // A source ending in "\imp.xlsx" gives "ERR_imp.xlsx" in the same folder.
                string _newFileName = "ERR_" + currPath.Substring(currPath.LastIndexOf("\\") + 1);
                string newPath = currPath.Substring(0, currPath.LastIndexOf("\\") + 1) + _newFileName;
                string currentFile = info[1].Substring(info[1].LastIndexOf("\\") + 1);
                // Excel processes whose window title shows either file name are killed and
                // awaited, so neither file is held open when it is overwritten and rewritten.
                Process[] procs = Process.GetProcesses();
                var runningExcelProcs = from proc in procs
                                        where proc.ProcessName.Equals("EXCEL")
                                          && (proc.MainWindowTitle.Contains(_newFileName)
                                          || proc.MainWindowTitle.Contains(currentFile))
                                        select proc;
                Process[] tmp = runningExcelProcs.ToArray();
                foreach(Process p in tmp)
                {
                    p.Kill();
                    p.WaitForExit();
                }
                // The copy overwrites any earlier ERR_ file, so every export starts from the
                // current source.
                File.Copy(currPath, newPath, true);
                addCommentToExcel_Infragistic(newPath, StartUp.tbNoticErr);
            }
        }
        /// <summary>
        /// Marks workSheet from tbErr. Each detail row (tag 1) with addresses in col2 yellow-fills
        /// those cells and adds its group title to their comments. Header rows, group rows and rows
        /// without addresses are skipped.
        /// </summary>
        private static void GenCommentErrToExcel(DataTable tbErr, Worksheet workSheet)
        {
            foreach (DataRow drr in tbErr.Rows)
            {
                if (drr["tag"].ToString().Equals("1")
                    && !string.IsNullOrEmpty(drr["col2"].ToString().Trim()))
                {
                    string nameCol = drr["title"].ToString().Trim();
                    // "Danh sách lỗi" becomes "Lỗi": the 9-character prefix is dropped and the
                    // first letter is capitalised.
                    if (nameCol.StartsWith("Danh sách"))
                    {
                        nameCol = nameCol.Substring(9);
                        nameCol = nameCol.Trim();
                        nameCol = nameCol.First().ToString().ToUpper() + nameCol.Substring(1);
                    }
                    // col2 holds addresses like "B12,D12", each passed to GetCell as an A1
                    // reference.
                    string[] cells = drr["col2"].ToString().Trim().Split(',');
                    foreach (string strCell in cells)
                    {
                        WorksheetCell wCell = workSheet.GetCell(strCell);
                        wCell.CellFormat.FillPattern = FillPatternStyle.Solid;
                        wCell.CellFormat.FillPatternForegroundColor = Colors.Yellow;
                        string output = string.Empty;
                        WorksheetCellComment wComment = wCell.Comment;
                        // A cell flagged by several groups keeps one comment, with each title on
                        // its own line.
                        if (wComment != null)
                        {
                            output = wComment.Text.ToString().Trim();
                            output = output + (string.IsNullOrEmpty(output) ? string.Empty : "\n") + nameCol;
                            wComment.Text = new FormattedString(output);
                            // The font run from index 0 covers the whole text, so the entire
                            // comment is bold.
                            FormattedStringFont wFont = wComment.Text.GetFont(0);
                            wFont.Bold = ExcelDefaultableBoolean.True;
                        }
                        else
                        {
                            wCell.Comment = new WorksheetCellComment();
                            wCell.Comment.Text = new FormattedString(nameCol);
                            FormattedStringFont wFont = wCell.Comment.Text.GetFont(0);
                            wFont.Bold = ExcelDefaultableBoolean.True;
                        }
                    }
                }
            }
        }
    }
}
