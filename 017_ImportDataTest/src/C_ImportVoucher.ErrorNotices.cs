/*
 * Reports validation errors found while importing vouchers from Excel, either as grouped rows in
 * the shared StartUp.tbNoticErr table (when isShowAllErr is set) or as a modal browse dialog for
 * each error set. In collect mode, each error group takes the next value of the shared iErr
 * counter and adds three kinds of rows under the label "L" + iErr: a summary row (tag 0, short
 * title in the first field column), a header row (tag 0, field captions) and one detail row per
 * offending record (tag 1). Cell addresses are built from DataImpStruct header text plus the
 * record's cell_ex, and values are formatted by formatValueErr using tbFormatEx, tbMant and the
 * Option number formats. ExportExcelNoticeErr then copies the source workbook to an "ERR_" file
 * and passes tbNoticErr to addCommentToExcel_Infragistic. GenCommentErrToExcel turns tag 1 rows
 * into yellow-filled, commented cells on a worksheet.
 */
using Infragistics.Documents.Excel;
using DalnoLio;
using static DalnoLio.Sys;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowse1;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace ImportDataTest
{
    partial class C_ImportVoucher
    {
        /// <summary>
        /// Checks two result sets: table 0 holds duplicate codes and table 1 holds nested codes.
        /// Each non-empty table is either added to tbNoticErr or shown in its own dialog.
        /// fields_trung and fields_long are ';'-separated field specs such as "ma_vt:H=Caption",
        /// one per table. Returns true only when neither table exists with rows.
        /// </summary>
        private static bool ShowTrung(DataSet dsResult, string fields_trung, string fields_long)
        {
            // Counts how many of the two tables held rows; the return value depends only on this
            // being zero.
            int iError = 0;
            if (dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
            {
                // Collect mode only appends rows to the shared notice table and shows nothing. The
                // else branch closes the waiting window and shows the rows at once.
                if (isShowAllErr)
                {
                    // The shared counter is incremented before any row is written, so the summary,
                    // header and detail rows of this group all carry the same "L" + iErr label.
                    iErr += 1;

                    string value = StartupBase.M_LAN.Equals("V") ? "Mã trùng từ dữ liệu Excel" : "The same code excel data";
                    string value2 = value;
                    if (value2.StartsWith("Danh sách"))
                    {
                        value2 = value2.Substring(9);
                        value2 = value2.Trim();
                        value2 = "Ds " + value2;
                    }
                    // Positional summary row: tag 0, full title, group label, empty cell list,
                    // then the short title in the fifth column. The "Danh sách" shortening above
                    // only changes titles that begin with that prefix.
                    StartUp.tbNoticErr.Rows.Add(0, value, "L" + iErr.ToString(), string.Empty, value2);

                    string cellinErr = string.Empty;

                    DataTable tbFormStruct = StartUp.DataImpStruct.Tables[0];

                    string[] aField = fields_trung.Split(';');
                    // Field values go to column index 4 onward, so the table needs aField.Length +
                    // 4 columns. Missing columns are named "col" + (index - 1): for example, with
                    // 3 fields and 5 existing columns, indexes 5 and 6 are added as "col4" and
                    // "col5".
                    if (StartUp.tbNoticErr.Columns.Count < aField.Length + 4)
                    {
                        for (int i = StartUp.tbNoticErr.Columns.Count; i < (aField.Length + 4); i++)
                            StartUp.tbNoticErr.Columns.Add("col" + (i - 1).ToString(), typeof(string));
                    }
                    #region dong viet field header
                    // The header row puts "Ô"/"Cell" in col2 as the caption of the cell-address
                    // column, and each field's caption at index i + 4.
                    var drheader = StartUp.tbNoticErr.NewRow();
                    drheader["tag"] = 0;
                    drheader["title"] = value;
                    drheader["col1"] = "L" + iErr.ToString();
                    drheader["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                    for (int i = 0; i < aField.Length; i++)
                    {
                        string[] item = aField[i].Split(':');
                        foreach (string str in item)
                        {
                            // Any ':'-part that starts with "h=", ignoring case and spaces, gives
                            // the caption. It takes the text between the first and second '=':
                            // "ma_vt:H=Code" yields "Code". Fields without such a part leave their
                            // header cell empty.
                            if (str.ToLower().Replace(" ", "").StartsWith("h="))
                                drheader[i + 4] = str.Split('=')[1];
                        }
                    }
                    StartUp.tbNoticErr.Rows.Add(drheader);
                    #endregion

                    // Cell addresses can only be built when the result rows carry both the Excel
                    // row (cell_ex) and the list of failing column names (check_fname).
                    if (dsResult.Tables[0].Columns.Contains("cell_ex") && dsResult.Tables[0].Columns.Contains("check_fname"))
                    {
                        foreach (DataRow dr in dsResult.Tables[0].Rows)
                        {
                            cellinErr = string.Empty;

                            string names = dr["check_fname"].ToString().Trim();
                            string[] colNames = names.Split(',');
                            for (int i = 0; i < colNames.Length; i++)
                            {
                                string item = colNames[i];
                                // The left side is trimmed and lowercased but the check_fname name
                                // is not, so only lowercase names match. Each match adds the
                                // struct row's header text followed by cell_ex, comma-joined:
                                // header "C" and cell_ex "15" give "C15", a string later passed to
                                // GetCell.
                                DataRow _dr = tbFormStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(item)).FirstOrDefault();
                                if (_dr != null)
                                    cellinErr += (string.IsNullOrEmpty(cellinErr) ? string.Empty : ",") + _dr["header"].ToString().Trim() + dr["cell_ex"].ToString().Trim();
                            }

                            // Detail row: tag 1 marks it as a record row, which
                            // GenCommentErrToExcel relies on; col2 holds the comma-joined cell
                            // addresses.
                            DataRow drNew = StartUp.tbNoticErr.NewRow();
                            drNew["tag"] = 1;
                            drNew["title"] = value;
                            drNew["col1"] = "L" + iErr.ToString();
                            drNew["col2"] = cellinErr;
                            for (int i = 0; i < aField.Length; i++)
                            {
                                // Only the part before the first ':' is the column name. It must
                                // exist in the result table, or the Columns[str] lookup returns
                                // null and DataType throws.
                                string str = aField[i].Split(':')[0];
                                string stype = dsResult.Tables[0].Columns[str].DataType.Name.ToString();
                                // cellinErr is passed so formatValueErr can read the row number
                                // from the first address and look up that row's currency in
                                // tbMant.
                                drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(drNew);
                        }
                    }
                    else
                    {
                        // Without cell_ex/check_fname, col2 stays empty, so these rows list values
                        // but get no Excel comment.
                        foreach (DataRow dr in dsResult.Tables[0].Rows)
                        {
                            cellinErr = string.Empty;
                            DataRow drNew = StartUp.tbNoticErr.NewRow();
                            drNew["tag"] = 1;
                            drNew["title"] = value;
                            drNew["col1"] = "L" + iErr.ToString();
                            drNew["col2"] = cellinErr;
                            for (int i = 0; i < aField.Length; i++)
                            {
                                string str = aField[i].Split(':')[0];
                                string stype = dsResult.Tables[0].Columns[str].DataType.Name.ToString();
                                drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(drNew);
                        }
                    }
                    iError++;
                }
                else
                {
                    if (StartUp.waiting != null)
                        StartUp.waiting.Close();
                    // The dialog receives an extra "lan" column captioned with the duplicate line
                    // numbers; the nested-code dialog below gets no such column.
                    FormBrowse frm = new FormBrowse(StartupBase.SysObj, dsResult.Tables[0].DefaultView, fields_trung + ";lan:H=Số dòng bị trùng");
                    frm.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau("Danh sách mã trùng từ dữ liệu Excel") : "The same code excel data";
                    frm.frmBrw.LanguageID = "ImportDataTest_5";
                    frm.ShowDialog();
                    iError++;
                }
            }

            // Nested-code table; the layout matches table 0, except for how values are written
            // when tbMant is null.
            if (dsResult.Tables.Count > 1 && dsResult.Tables[1].Rows.Count > 0)
            {
                if (isShowAllErr)
                {
                    iErr += 1;
                    string value = StartupBase.M_LAN.Equals("V") ? "Mã lồng nhau" : "The nested code";
                    string value2 = value;
                    if (value2.StartsWith("Danh sách"))
                    {
                        value2 = value2.Substring(9);
                        value2 = value2.Trim();
                        value2 = "Ds " + value2;
                    }
                    StartUp.tbNoticErr.Rows.Add(0, value, "L" + iErr.ToString(), string.Empty, value2);
                    string cellinErr = string.Empty;
                    DataTable tbFormStruct = StartUp.DataImpStruct.Tables[0];
                    string[] aField = fields_long.Split(';');
                    if (StartUp.tbNoticErr.Columns.Count < aField.Length + 4)
                    {
                        for (int i = StartUp.tbNoticErr.Columns.Count; i < (aField.Length + 4); i++)
                            StartUp.tbNoticErr.Columns.Add("col" + (i - 1).ToString(), typeof(string));
                    }
                    #region dong viet field header
                    var drheader = StartUp.tbNoticErr.NewRow();
                    drheader["tag"] = 0;
                    drheader["title"] = value;
                    drheader["col1"] = "L" + iErr.ToString();
                    drheader["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                    for (int i = 0; i < aField.Length; i++)
                    {
                        string[] item = aField[i].Split(':');
                        foreach (string str in item)
                        {
                            if (str.ToLower().Replace(" ", "").StartsWith("h="))
                                drheader[i + 4] = str.Split('=')[1];
                        }
                    }
                    StartUp.tbNoticErr.Rows.Add(drheader);
                    #endregion

                    if (dsResult.Tables[1].Columns.Contains("cell_ex") && dsResult.Tables[1].Columns.Contains("check_fname"))
                    {
                        foreach (DataRow dr in dsResult.Tables[1].Rows)
                        {
                            cellinErr = string.Empty;

                            string names = dr["check_fname"].ToString().Trim();
                            string[] colNames = names.Split(',');
                            for (int i = 0; i < colNames.Length; i++)
                            {
                                string item = colNames[i];
                                DataRow _dr = tbFormStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(item)).FirstOrDefault();
                                if (_dr != null)
                                    cellinErr += (string.IsNullOrEmpty(cellinErr) ? string.Empty : ",") + _dr["header"].ToString().Trim() + dr["cell_ex"].ToString().Trim();
                            }

                            DataRow drNew = StartUp.tbNoticErr.NewRow();
                            drNew["tag"] = 1;
                            drNew["title"] = value;
                            drNew["col1"] = "L" + iErr.ToString();
                            drNew["col2"] = cellinErr;
                            for (int i = 0; i < aField.Length; i++)
                            {
                                string str = aField[i].Split(':')[0];
                                string stype = dsResult.Tables[1].Columns[str].DataType.Name.ToString();
                                // With no tbMant loaded, the raw cell object is copied
                                // unformatted; otherwise it goes through formatValueErr like table
                                // 0.
                                if (tbMant == null)
                                    drNew[i + 4] = dr[str];
                                else
                                    drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(drNew);
                        }
                    }
                    else
                    {
                        foreach (DataRow dr in dsResult.Tables[1].Rows)
                        {
                            cellinErr = string.Empty;

                            DataRow drNew = StartUp.tbNoticErr.NewRow(); ;
                            drNew["tag"] = 1;
                            drNew["title"] = value;
                            drNew["col1"] = "L" + iErr.ToString();
                            drNew["col2"] = cellinErr;
                            for (int i = 0; i < aField.Length; i++)
                            {
                                string str = aField[i].Split(':')[0];
                                string stype = dsResult.Tables[1].Columns[str].DataType.Name.ToString();
                                if (tbMant == null)
                                    drNew[i + 4] = dr[str];
                                else
                                    drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                            }
                            StartUp.tbNoticErr.Rows.Add(drNew);
                        }
                    }
                    iError++;
                }
                else
                {
                    if (StartUp.waiting != null)
                        StartUp.waiting.Close();
                    FormBrowse frm = new FormBrowse(StartupBase.SysObj, dsResult.Tables[1].DefaultView, fields_long);
                    frm.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau("Danh sách mã lồng nhau") : "The nested code";
                    frm.frmBrw.LanguageID = "ImportDataTest_6";
                    frm.ShowDialog();
                    iError++;
                }
            }

            // True means no duplicate or nested codes were found.
            return iError == 0;
        }
        /// <summary>
        /// Returns the digits of v up to the first comma and skips every other character. Applied
        /// to a cell list, this gives the Excel row of the first address: "AB7,C7" yields "7". An
        /// empty or digit-free v yields "".
        /// </summary>
        private static string getNum(string v)
        {
            string result = string.Empty;
            foreach (var item in v)
            {
                if (char.IsDigit(item))
                {
                    result += item.ToString();
                }
                else
                {
                    if (item.ToString().Equals(","))
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the trimmed text of obj with every digit removed: "tien_nt2" becomes "tien_nt".
        /// This lets a numbered column name be tested for a "_nt" suffix.
        /// </summary>
        private static string getStringInObject(Object obj)
        {
            string result = string.Empty;
            foreach (var item in obj.ToString().Trim())
            {
                if (char.IsDigit(item))
                {
                    continue;
                }
                result += item.ToString();
            }
            return result;
        }
        /// <summary>
        /// Formats v for display in the notice table. A non-empty cformat in a matching tbFormatEx
        /// row takes precedence; without a matching row, the column's data type decides. c is the
        /// cell-address list, used to find the row's currency.
        /// </summary>
        private static string formatValueErr(string cName, string cType, string v, string c)
        {
            // Empty values stay empty, so a DBNull turned into "" by the caller is never parsed.
            if (string.IsNullOrEmpty(v))
                return string.Empty;
            // The tbFormatEx cname must equal cName exactly (trimmed, case-sensitive). A found row
            // with an empty or unknown cformat returns v unchanged, without falling back to the
            // type check.
            DataRow dr = StartUp.tbFormatEx.Select().Where(x => x["cname"].ToString().Trim().Equals(cName)).FirstOrDefault();
            if (dr != null)
            {
                string format = dr["cformat"].ToString().Trim();
                if (!string.IsNullOrEmpty(format))
                {
                    switch (format)
                    {
                        // DateTime.Parse uses the current culture and throws if v is not a date.
                        // The output is always day-month-year with dashes.
                        case "d":
                            if (!string.IsNullOrEmpty(v))
                            {
                                return DateTime.Parse(v).ToString("dd-MM-yyyy");
                            }
                            break;
                        case "n":
                            {
                                decimal value2 = 0;
                                // A value that fails to parse is formatted as 0.
                                decimal.TryParse(v, out value2);
                                string index = getNum(c);
                                DataRow drnt = null;
                                // tbMant rows are matched by their stt text against the Excel row
                                // number from the first cell address. With no match, or no tbMant,
                                // the currency defaults to "VND".
                                if (tbMant != null)
                                    drnt = tbMant.Select().Where(x => x["stt"].ToString().Trim().Equals(index)).FirstOrDefault();
                                string ma_nt = "VND";
                                if (drnt != null)
                                    ma_nt = drnt["ma_nt"].ToString().Trim();
                                // Prefixes are tested in order: quantity (so_luong/sl), then
                                // amount prefixes, then price (gia). Any other name breaks out and
                                // returns v unformatted. The chosen Option value is inserted as
                                // the format specifier of "{0:...}".
                                if (cName.StartsWith("so_luong") || cName.StartsWith("sl"))
                                    return string.Format("{0:" + Option.M_IP_SL + "}", value2);
                                else if (cName.StartsWith("tien") || cName.StartsWith("t_tien") || cName.StartsWith("ps") || cName.StartsWith("t_ps") || cName.StartsWith("t_tt") || cName.StartsWith("t_thue") || cName.StartsWith("du_no") || cName.StartsWith("du_co") || cName.StartsWith("lk_no") || cName.StartsWith("lk_co"))
                                {
                                    // Only when the row currency equals the base currency M_MA_NT0
                                    // does the "_nt" suffix choose between the _NT and plain
                                    // patterns. Any other currency always uses the plain pattern.
                                    if (StartupBase.M_MA_NT0.Equals(ma_nt))
                                    {
                                        string ch = getStringInObject(cName);
                                        // The suffix is read from the name with its digits
                                        // removed, so "tien_nt2" counts as "_nt".
                                        if (ch.Trim().Substring(ch.Length - 3).ToLower().Equals("_nt"))
                                            return string.Format("{0:" + Option.M_IP_TIEN_NT + "}", value2);
                                        else
                                            return string.Format("{0:" + Option.M_IP_TIEN + "}", value2);
                                    }
                                    else
                                        return string.Format("{0:" + Option.M_IP_TIEN + "}", value2);
                                }
                                else if (cName.StartsWith("gia"))
                                {
                                    if (StartupBase.M_MA_NT0.Equals(ma_nt))
                                    {
                                        string ch = getStringInObject(cName);
                                        if (ch.Trim().Substring(ch.Length - 3).ToLower().Equals("_nt"))
                                            return string.Format("{0:" + Option.M_IP_GIA_NT + "}", value2);
                                        else
                                            return string.Format("{0:" + Option.M_IP_GIA + "}", value2);
                                    }
                                    else
                                        return string.Format("{0:" + Option.M_IP_GIA + "}", value2);
                                }
                                break;
                            }
                    }
                }
            }
            else
            {
                // The type names compared here come from DataColumn.DataType.Name ("DateTime",
                // "Decimal"), so only those two column types are reformatted.
                if (cType.ToLower().Equals("datetime"))
                {
                    return DateTime.Parse(v).ToString("dd-MM-yyyy");
                }
                else if (cType.ToLower().Equals("decimal"))
                {
                    // Same currency and name-prefix rules as the "n" format case.
                    decimal value2 = 0;
                    decimal.TryParse(v, out value2);
                    string index = getNum(c);
                    DataRow drnt = null;
                    if (tbMant != null)
                        drnt = tbMant.Select().Where(x => x["stt"].ToString().Trim().Equals(index)).FirstOrDefault();
                    string ma_nt = "VND";
                    if (drnt != null)
                        ma_nt = drnt["ma_nt"].ToString().Trim();
                    if (cName.StartsWith("so_luong") || cName.StartsWith("sl"))
                        return string.Format("{0:" + Option.M_IP_SL + "}", value2);
                    else if (cName.StartsWith("tien") || cName.StartsWith("t_tien") || cName.StartsWith("ps") || cName.StartsWith("t_ps") || cName.StartsWith("t_tt") || cName.StartsWith("t_thue") || cName.StartsWith("du_no") || cName.StartsWith("du_co") || cName.StartsWith("lk_no") || cName.StartsWith("lk_co"))
                    {
                        if (StartupBase.M_MA_NT0.Equals(ma_nt))
                        {
                            string ch = getStringInObject(cName);
                            if (ch.Trim().Substring(ch.Length - 3).ToLower().Equals("_nt"))
                                return string.Format("{0:" + Option.M_IP_TIEN_NT + "}", value2);
                            else
                                return string.Format("{0:" + Option.M_IP_TIEN + "}", value2);
                        }
                        else
                            return string.Format("{0:" + Option.M_IP_TIEN + "}", value2);
                    }
                    else if (cName.StartsWith("gia"))
                    {
                        if (StartupBase.M_MA_NT0.Equals(ma_nt))
                        {
                            string ch = getStringInObject(cName);
                            if (ch.Trim().Substring(ch.Length - 3).ToLower().Equals("_nt"))
                                return string.Format("{0:" + Option.M_IP_GIA_NT + "}", value2);
                            else
                                return string.Format("{0:" + Option.M_IP_GIA + "}", value2);
                        }
                        else
                            return string.Format("{0:" + Option.M_IP_GIA + "}", value2);
                    }
                }
            }
            // Reached for strings, unlisted names, unknown formats and any other column type.
            return v;
        }
        /// <summary>
        /// Reports one error set under the given title: appended to tbNoticErr in collect mode,
        /// otherwise shown in a FormBrowse1 dialog. fields uses the same ';'/':'/"H=" spec as
        /// ShowTrung. Unlike ShowTrung, it returns nothing and does not count errors.
        /// </summary>
        public static void ShowError(DataTable data, string fields, string title)
        {

            if (isShowAllErr)
            {
                iErr++;
                // The short title drops a leading "Danh sách" (9 characters) or "những" (5
                // characters) and prefixes "Ds ". "Danh sách mã sai" gives "Ds mã sai".
                string value2 = title;
                if (value2.StartsWith("Danh sách"))
                {
                    value2 = value2.Substring(9);
                    value2 = value2.Trim();
                    value2 = "Ds " + value2;
                }
                else if (value2.ToLower().Trim().StartsWith("những"))
                {
                    // The prefix test is case-insensitive on the trimmed title, but Substring cuts
                    // the untrimmed text.
                    value2 = value2.Substring(5);
                    value2 = value2.Trim();
                    value2 = "Ds " + value2;
                }
                StartUp.tbNoticErr.Rows.Add(0, title, "L" + iErr.ToString(), string.Empty, value2);

                string cellinErr = string.Empty;

                DataTable tbFormStruct = StartUp.DataImpStruct.Tables[0];

                string[] aField = fields.Split(';');
                if (StartUp.tbNoticErr.Columns.Count < aField.Length + 4)
                {
                    for (int i = StartUp.tbNoticErr.Columns.Count; i < (aField.Length + 4); i++)
                        StartUp.tbNoticErr.Columns.Add("col" + (i - 1).ToString(), typeof(string));
                }
                #region dong viet field header
                var drheader = StartUp.tbNoticErr.NewRow();
                drheader["tag"] = 0;
                drheader["title"] = title;
                drheader["col1"] = "L" + iErr.ToString();
                drheader["col2"] = DalnoLio.StartupBase.M_LAN == "V" ? "Ô" : "Cell";
                for (int i = 0; i < aField.Length; i++)
                {
                    string[] item = aField[i].Split(':');
                    foreach (string str in item)
                    {
                        if (str.ToLower().Replace(" ", "").StartsWith("h="))
                            drheader[i + 4] = str.Split('=')[1];
                    }
                }
                StartUp.tbNoticErr.Rows.Add(drheader);
                #endregion
                // Cell addresses are chosen in one of three ways: per failing column from
                // check_fname, per non-empty decimal column when stt and check_tien_nhap_le are
                // present, or none at all.
                if (data.Columns.Contains("cell_ex") && data.Columns.Contains("check_fname"))
                {
                    foreach (DataRow dr in data.Rows)
                    {
                        cellinErr = string.Empty;

                        string names = dr["check_fname"].ToString().Trim();
                        string[] colNames = names.Split(',');
                        for (int i = 0; i < colNames.Length; i++)
                        {
                            string item = colNames[i];
                            DataRow _dr = tbFormStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(item)).FirstOrDefault();
                            if (_dr != null)
                            {
                                // data.Columns["formulaExNum"] + "" is empty only when that column
                                // is absent. When present, each listed column is flagged only if
                                // its own value satisfies the condition in formulaExNum; otherwise
                                // every matched column is flagged.
                                if (!string.IsNullOrEmpty(data.Columns["formulaExNum"] + "") && !item.Equals("formulaExNum"))
                                {
                                    // Decimal commas become points, then the condition text is
                                    // appended and evaluated by DataTable.Compute. Value "1,5"
                                    // with formulaExNum "> 0" evaluates "1.5> 0" to True. An
                                    // expression Compute cannot parse throws.
                                    string formula = dr[item].ToString().Trim().Replace(",", ".") + dr["formulaExNum"].ToString();
                                    object objValue = new DataTable().Compute(formula, null);
                                    // This writes into the caller's row after the formula has used
                                    // the original value. A decimal that is 0 or unparsable
                                    // becomes DBNull, so formatValueErr later shows it as blank.
                                    if (data.Columns[item].DataType.Name.ToLower().Equals("decimal"))
                                    {
                                        decimal temp = 0;
                                        decimal.TryParse(dr[item].ToString(), out temp);
                                        if (temp == 0)
                                            dr[item] = DBNull.Value;
                                    }
                                    // Compute returns a boolean for a comparison; only a result
                                    // whose text is "true" flags the cell.
                                    if (objValue != null)
                                    {
                                        if (objValue.ToString().Trim().ToLower().Equals("true"))
                                            cellinErr += (string.IsNullOrEmpty(cellinErr) ? string.Empty : ",") + _dr["header"].ToString().Trim() + dr["cell_ex"].ToString().Trim();
                                    }
                                }
                                else
                                    cellinErr += (string.IsNullOrEmpty(cellinErr) ? string.Empty : ",") + _dr["header"].ToString().Trim() + dr["cell_ex"].ToString().Trim();
                            }
                        }
                        DataRow drNew = StartUp.tbNoticErr.NewRow();
                        drNew["tag"] = 1;
                        drNew["title"] = title;
                        drNew["col1"] = "L" + iErr.ToString();
                        drNew["col2"] = cellinErr;
                        for (int i = 0; i < aField.Length; i++)
                        {
                            string str = aField[i].Split(':')[0];
                            string stype = data.Columns[str].DataType.Name.ToString();
                            drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(drNew);
                    }
                }
                else if (data.Columns.Contains("stt") && data.Columns.Contains("check_tien_nhap_le"))
                {
                    // For each record, flags every decimal column with a non-empty value, except
                    // the listed bookkeeping columns and any name containing "_tmp". Here both
                    // sides of the DataImpStruct lookup are lowercased.
                    foreach (DataRow dr in data.Rows)
                    {
                        cellinErr = string.Empty;
                        foreach (DataColumn col in data.Columns)
                        {
                            if (col.ColumnName != "check_tien_nhap_le" && col.ColumnName != "cell_ex" && col.ColumnName != "stt" && col.ColumnName != "so_ct" && col.ColumnName != "Vbrowse" && col.ColumnName != "Ebrowse" && !col.ColumnName.Contains("_tmp"))
                            {
                                if (col.DataType.Name.ToLower().Equals("decimal") && !string.IsNullOrEmpty(dr[col.ColumnName].ToString().Trim()))
                                {
                                    DataRow _dr = tbFormStruct.Select().Where(x => x["col"].ToString().Trim().ToLower().Equals(col.ColumnName.ToLower())).FirstOrDefault();
                                    if (_dr != null)
                                        cellinErr += (string.IsNullOrEmpty(cellinErr) ? string.Empty : ",") + _dr["header"].ToString().Trim() + dr["cell_ex"].ToString().Trim();
                                }
                            }
                        }
                        DataRow drNew = StartUp.tbNoticErr.NewRow();
                        drNew["tag"] = 1;
                        drNew["title"] = title;
                        drNew["col1"] = "L" + iErr.ToString();
                        drNew["col2"] = cellinErr;
                        for (int i = 0; i < aField.Length; i++)
                        {
                            string str = aField[i].Split(':')[0];
                            string stype = data.Columns[str].DataType.Name.ToString();
                            drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(drNew);
                    }
                }
                else
                {
                    // No cell information is available, so col2 stays empty and
                    // GenCommentErrToExcel skips these rows.
                    foreach (DataRow dr in data.Rows)
                    {
                        cellinErr = string.Empty;
                        DataRow drNew = StartUp.tbNoticErr.NewRow();
                        drNew["tag"] = 1;
                        drNew["title"] = title;
                        drNew["col1"] = "L" + iErr.ToString();
                        drNew["col2"] = cellinErr;
                        for (int i = 0; i < aField.Length; i++)
                        {
                            string str = aField[i].Split(':')[0];
                            string stype = data.Columns[str].DataType.Name.ToString();
                            drNew[i + 4] = formatValueErr(str, stype, dr[str].ToString().Trim(), cellinErr);
                        }
                        StartUp.tbNoticErr.Rows.Add(drNew);
                    }
                }
            }
            else
            {
                // The title is passed through Cat_Dau before it is used as the dialog title.
                if (StartUp.waiting != null)
                    StartUp.waiting.Close();
                FormBrowse1 frm = new FormBrowse1(StartupBase.SysObj, data.DefaultView, fields);
                frm.frmBrw.Title = SysFunc.Cat_Dau(title);
                frm.frmBrw.LanguageID = "ImportDataTest_4";
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Looks up one dtImexMessage row by ma_imex and stt. Vietnamese (M_LAN "V") reads
        /// field/title; any other language reads field2/title2. flag 0 selects the field text and
        /// any other flag the title text. With no matching row, dr[0] throws
        /// IndexOutOfRangeException; with several, the first is used.
        /// </summary>
        public static string GetImexMessage(string M_LAN, string ma_imex, string stt, int flag)
        {
            string result = string.Empty;
            // Single quotes are doubled so the values stay inside the quoted literals of the
            // DataTable.Select filter expression.
            DataRow[] dr = StartUp.dtImexMessage.Select(string.Format("ma_imex = '{0}' and stt = '{1}'", ma_imex.Trim().Replace("'", "''"), stt.Trim().Replace("'", "''")));
            if (M_LAN.Equals("V"))
            {
                if (flag == 0)
                    result = dr[0]["field"].ToString().Trim();
                else
                    result = dr[0]["title"].ToString().Trim();
            }
            else
            {
                if (flag == 0)
                    result = dr[0]["field2"].ToString().Trim();
                else
                    result = dr[0]["title2"].ToString().Trim();
            }
            return result;
        }
        /// <summary>
        /// info[0] is the workbook to copy and info[1] a second path whose file name is matched
        /// against Excel window titles. An empty array does nothing; a non-empty array must have at
        /// least two entries.
        /// </summary>
        private static void ExportExcelNoticeErr(string[] info)
        {
            if (info.Length != 0)
            {
                string _currentFile = info[0];
                // The copy goes next to the source with an "ERR_" prefix: "dir\a.xlsx" becomes
                // "dir\ERR_a.xlsx". Without a backslash, LastIndexOf gives -1, so the name is the
                // whole string and the directory part is empty.
                string _newFileName = "ERR_" + _currentFile.Substring(_currentFile.LastIndexOf("\\") + 1);
                string _newFileFullPath = _currentFile.Substring(0, _currentFile.LastIndexOf("\\") + 1) + _newFileName;
                string _currentFileName = info[1].Substring(info[1].LastIndexOf("\\") + 1);
                // Any EXCEL process whose main window title shows either file name is killed and
                // awaited. This releases file locks before the copy overwrites the ERR_ file, and
                // those Excel windows close without saving.
                Process[] processlist = Process.GetProcesses();
                Process[] processRunning = processlist.Where(x => x.ProcessName.Equals("EXCEL") && (x.MainWindowTitle.Contains(_newFileName) || x.MainWindowTitle.Contains(_currentFileName))).ToArray();
                foreach (Process process in processRunning)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                // Overwrites any earlier ERR_ file, then hands the fresh copy and the collected
                // notice rows to addCommentToExcel_Infragistic.
                File.Copy(_currentFile, _newFileFullPath, true);
                addCommentToExcel_Infragistic(_newFileFullPath, StartUp.tbNoticErr);
            }
        }
        /// <summary>
        /// Marks every cell listed in a detail row's col2 on the given worksheet with a solid
        /// yellow fill and a comment holding the error title. A cell flagged by several groups, or
        /// listed twice, collects one line per occurrence.
        /// </summary>
        private static void GenCommentErrToExcel(DataTable tbErr, Worksheet workSheet)
        {
            foreach (DataRow dr in tbErr.Rows)
            {
                // Only detail rows (tag 1) with at least one cell address are used; summary,
                // header and address-less rows are skipped.
                if (dr["tag"].ToString().Equals("1") && !string.IsNullOrEmpty(dr["col2"].ToString().Trim()))
                {
                    string value = dr["title"].ToString().Trim();
                    if (value.StartsWith("Danh sách"))
                    {
                        value = value.Substring(9);
                        value = value.Trim();
                        // Drops a leading "Danh sách" and capitalizes the next letter: "Danh sách
                        // mã trùng" becomes "Mã trùng". Other titles are used as they are.
                        value = value.First().ToString().ToUpper() + value.Substring(1);
                    }
                    string[] cell = dr["col2"].ToString().Trim().Split(',');
                    foreach (string cellInEcxel in cell)
                    {
                        // Each comma-separated entry is used directly as a cell address, such as
                        // "C15" built from a DataImpStruct header and cell_ex.
                        WorksheetCell wsc = workSheet.GetCell(cellInEcxel);
                        wsc.CellFormat.FillPattern = FillPatternStyle.Solid;
                        wsc.CellFormat.FillPatternForegroundColor = System.Windows.Media.Colors.Yellow;
                        string _cmtString = string.Empty;
                        // An existing comment keeps its text, and this title is appended on a new
                        // line.
                        if (wsc.Comment != null)
                        {
                            _cmtString = wsc.Comment.Text.ToString().Trim();
                            _cmtString = _cmtString + (string.IsNullOrEmpty(_cmtString) ? string.Empty : "\n") + value;
                            wsc.Comment.Text = new FormattedString(_cmtString);
                            // Bold is set on the font obtained from index 0, which starts at the
                            // first character, after the new text has been assigned.
                            FormattedStringFont fsFont = wsc.Comment.Text.GetFont(0);
                            fsFont.Bold = ExcelDefaultableBoolean.True;
                        }
                        else
                        {
                            wsc.Comment = new WorksheetCellComment { Text = new FormattedString(value) };
                            FormattedStringFont fsFont = wsc.Comment.Text.GetFont(0);
                            fsFont.Bold = ExcelDefaultableBoolean.True;
                        }
                    }
                }
            }
        }
    }
}
