/*
 * Holds the data behind a screen of entries and runs them through the stored procedure named by
 * Cmd.Store_proc. GetList must run first: it loads a DataSet for Year, whose table 0 is exposed as
 * Ph (headers) and table 1 as Ct (details), and it builds a one-row Info table. Execute opens a
 * parameter dialog, copies the chosen periods back into Ky1/Ky2 and stamps the unit code onto the
 * selected headers. It then calls the procedure with a @Type of CHECK and NEW, DEL, PRINT or RATE.
 * Grid edits are saved by taking a snapshot with SavePhMemvar/SaveCtMemvar before editing, after
 * which UpdatePhChanged/UpdateCtChanged write a parameterised UPDATE of the differing fields.
 */
#define DEBUG
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using JalroTra;
using System.Linq;
using System.Data.SqlClient;
using LorlaNor;
using Microsoft.Win32;

namespace Glctpb
{
    public class DataProvider
    {
        public DataSet Data { get; set; }
        public DataSet DataPrint { get; private set; }
        public DataSet DataRate { get; private set; }
        public int Year { get; set; }
        public int Ky1 { get; set; }
        public int Ky2 { get; set; }
        /// <summary>
        /// Ph and Ct index the loaded DataSet by position, so they work only after GetList has
        /// returned at least two tables, which IsValid reports.
        /// </summary>
        public DataTable Ph { get { return Data.Tables[0]; } }
        public DataTable Ct { get { return Data.Tables[1]; } }

        public DataTable Info { get; set; }

        // Thong so DB
        private int sizeLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");

        public DataProvider()
        {
            // Both periods default to the current month. The system variables override them only
            // when non-empty, and an exception stops the override at the point where it happens,
            // leaving the defaults.
            Ky1 = Ky2 = DateTime.Today.Month;
            object oKy1, oKy2;
            try
            {
                oKy1 = StartupBase.SysObj.GetSysVar("M_THANG1");
                oKy2 = StartupBase.SysObj.GetSysVar("M_THANG2");
                // Example: a stored value of "3" gives Ky1 = 3, while an empty string keeps the
                // current month.
                Ky1  = oKy1.ToString() == "" ? Ky1 : Convert.ToInt16(oKy1);
                Ky2  = oKy2.ToString() == "" ? Ky2 : Convert.ToInt16(oKy2);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
        
        //----------------------------------------------------------------------
        public void GetList()
        {
            // Info is rebuilt on each call with one blank row; Print mode in Execute writes into
            // row 0, so that row has to exist first.
            Info = new DataTable("tblInfo");
            Info.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            Info.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            Info.Columns.Add("so_ct");
            Info.Rows.Add(Info.NewRow());
            
            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = Year;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "GET";

            Data = StartupBase.SysObj.ExcuteReader(cmd);
        }
        //-----------------------------------------------------------------------
        private string GetSo_ct(int period)
        {
            // Only header rows whose tag is true are searched. The result is the first non-null
            // value in the period's number column, e.g. period 3 reads so_ct03 and period 12 reads
            // so_ct12; with no tagged rows or no value it returns "".
            var rowPhs = Ph.Select("tag=true");
            if (!rowPhs.Any()) return "";
            string tb = "so_ct" + period.ToString().Trim().PadLeft(2, '0');
            for (int i = 0; i < rowPhs.Length; i++)
            {
                if (!(rowPhs[i][tb] is DBNull))
                    return rowPhs[i][tb].ToString();
            }
            return "";
        }

        //-----------------------------------------------------------------------
        public bool Execute(Modes mode, string selectedEntry)
        {
            // selectedEntry is a comma-separated list of stt_rec keys, which DaNhaphs and
            // UpdateDvcs split on commas.
            if (selectedEntry == null) return false;
            GlctpbF4 frm = new GlctpbF4();
            frm.Mode = mode;
            // The default title is the Vietnamese print title. The other modes replace it in
            // either language, and Print replaces it only when the language is not V.
            string title = "In bút toán phân bổ";
            switch (mode)
            {
                case Modes.Post:
                    if (StartupBase.M_LAN == "V") title = "Tạo bút toán phân bổ"; else title = "Create";
                    break;
                case Modes.Delete:
                    if (StartupBase.M_LAN == "V") title = "Xoá bút toán phân bổ"; else title = "Delete";
                    break;
                case Modes.Rate:
                    if (StartupBase.M_LAN == "V") title = "Tính hệ số"; else title = "Calculate rate";
                    break;
                case Modes.Print:
                    if (StartupBase.M_LAN != "V") title = "Print";
                    break;
            }
            
            frm.DisplayLanguage = StartupBase.M_LAN;
            frm.BindingSysObj = StartupBase.SysObj;
            frm.Title = SysFunc.Cat_Dau(title);
            frm.Year = Year;
            frm.Ky1 = Ky1;
            frm.Ky2 = Ky2;
            SysFunc.LoadIcon(frm);

            // Cancelling the dialog returns false with nothing changed; Ky1 and Ky2 are copied
            // back only after confirmation.
            if (!frm.ShowDialog()) return false;

            Ky1 = frm.Ky1;
            Ky2 = frm.Ky2;

            DateTime ngay_ct1 = frm.txtNgay_ct1.dValue;
            DateTime ngay_ct2 = frm.txtNgay_ct2.dValue;
            // The header rows for the selected keys get the dialog's unit code in memory before
            // any procedure call.
            UpdateDvcs(selectedEntry, frm.txtMa_dvcs.Text.Trim());

            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = Year;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Stt_recs", SqlDbType.VarChar).Value = selectedEntry;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            // Them ma_dvcs
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = frm.txtMa_dvcs.Text.Trim();
            // All modes share one command and add their own @Type. In Post, @Type is added for
            // CHECK and then overwritten with NEW, not added a second time.
            switch (mode)
            {
                case Modes.Post:
                    // Post first requires a nonzero coefficient total for period Ky2 on every
                    // selected entry. A CHECK result whose first cell is 1 then asks the user to
                    // confirm before NEW is run.
                    if (!DaNhaphs(Ky1, Ky2, selectedEntry))return false;
                        cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CHECK";
                        DataSet data = StartupBase.SysObj.ExcuteReader(cmd);
                        // The cast requires the first column of the CHECK result to come back as
                        // an int.
                        if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0) 
                            if ((int)data.Tables[0].Rows[0][0] == 1)
                                if (ExMessageBox.Show(405, StartupBase.SysObj, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                    return false;

                        cmd.Parameters["@Type"].Value = "NEW";
                        StartupBase.SysObj.ExcuteNonQuery(cmd);
                        return true;
                case Modes.Delete:
                    if (ExMessageBox.Show(410, StartupBase.SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) 
                        return false;

                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    return true;
                case Modes.Print:
                    // Info's single row receives the dialog dates and the document number for
                    // period Ky1, alongside the rows loaded into DataPrint.
                    Info.Rows[0]["ngay_ct1"] = ngay_ct1;
                    Info.Rows[0]["ngay_ct2"] = ngay_ct2;
                    Info.Rows[0]["so_ct"] = GetSo_ct(Ky1);
                    
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "PRINT";
                    DataPrint = StartupBase.SysObj.ExcuteReader(cmd);
                    // A null or table-less result returns false with no message, while an empty
                    // first table shows a message first.
                    if (DataPrint == null || DataPrint.Tables.Count == 0) return false;
                    if (DataPrint.Tables[0].Rows.Count == 0) 
                    {
                        ExMessageBox.Show(415, StartupBase.SysObj, "Không có số liệu trong báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                    return true;
                case Modes.Rate:
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RATE";
                    DataRate = StartupBase.SysObj.ExcuteReader(cmd);
                    // The returned coefficients for period Ky2 are copied into matching Ct rows;
                    // e.g. Ky2 = 4 targets column heso04.
                    RefreshHs(string.Format("heso{0:00}", Ky2));
                    return true;
            }
            return false;
        }

        //----------------------------------------------------------------------
        private bool DaNhaphs(int ky1, int ky2, string entries)
        {
            // For each key, every matching Ct row's coefficient is converted with StartUp.ToDec,
            // written back and summed. A key whose sum is exactly 0, including one with no Ct
            // rows, shows a message and fails. Example: 0.4 and 0.6 sum to 1 and pass, while 0.5
            // and -0.5 sum to 0 and fail.
            string heso = string.Format("heso{0:00}", ky2);
            var arrEntry = entries.Split(',');
            decimal t = 0;
            decimal tongheso = -1;
            var tmp = new DataView(Ct);
            tmp.Sort = "stt_rec";
            foreach(var s in arrEntry)// stt_recs
            {
                tmp.RowFilter = "stt_rec = '" + s+ "'";
                tongheso = 0;
                foreach( var row in tmp)
                {
                    ((DataRowView)row)[heso] = t = StartUp.ToDec(((DataRowView)row)[heso]);
                    tongheso += t;
                }
                if (tongheso == 0)
                {
                    ExMessageBox.Show(420, StartupBase.SysObj, "Chưa khai báo hệ số phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); 
                    return false; 
                }
            }
            return true;
        }

        //----------------------------------------------------------------------
        private void UpdateDvcs(string entries, string ma_dvcs)
        {
            var arrEntry = entries.Split(',');

            var tmp = new DataView(Ph);
            // FindRows searches on the Sort column, so the view is sorted by stt_rec before
            // lookup. Keys with no header row are skipped.
            tmp.Sort = "stt_rec";
            foreach (var s in arrEntry)// stt_recs
            {
                var rows = tmp.FindRows(s);
                if (rows != null && rows.Any())
                    foreach(var row in rows)
                    {
                        row["ma_dvcs"] = ma_dvcs;
                    }
            }
        }

        //----------------------------------------------------------------------
        private bool IsStt_rec(string s1, string s2)
        {
            // Plain ordinal string equality, with no trimming or case folding.
            bool b =  s1 == s2;
            return b;
        }
        
        //----------------------------------------------------------------------
        private void RefreshHs(string fieldHs)
        {
            // When RATE returns no rows nothing happens, and Ct keeps its current coefficients.
            if (DataRate == null || DataRate.Tables.Count == 0 || DataRate.Tables[0].Rows.Count == 0) return;

            string where = "stt_rec = '{0}' AND stt_rec0 = '{1}'";
            DataRow[] dtarr;
            foreach (DataRow dr in DataRate.Tables[0].Rows)
            {
                // Rows are matched on both stt_rec and stt_rec0. Only the first match is updated,
                // and rate rows with no match are ignored.
                dtarr = Ct.Select(string.Format(where, dr["stt_rec"], dr["stt_rec0"]));
                if (dtarr != null && dtarr.Any()) dtarr[0][fieldHs] = dr[fieldHs];
            }
            // AcceptChanges marks the copied coefficients as unchanged, so Ct no longer reports
            // them as pending edits.
            Ct.AcceptChanges();
        }
        
        //----------------------------------------------------------------------
        public bool IsValid
        {
            get
            {
                return Data != null && Data.Tables.Count > 1;
            }
        }

        #region Sender PropertyChanged
        /// <summary>
        /// Cell values captured before an edit, in cell order, which the update methods compare
        /// index by index with the current cells.
        /// </summary>
        public object[] PhSeletedCells { get; set; }
        public object[] CtSeletedCells { get; set; }
        
        //----------------------------------------------------------------------
        public void SavePhMemvar(CellCollection cells)
        {
            // The first call fixes the array size; later calls reuse it and copy only as many
            // cells as it holds.
            if (PhSeletedCells == null) PhSeletedCells = new object[cells.Count];
            for (int i = 0; i < PhSeletedCells.Length; i++)
                PhSeletedCells[i] = cells[i].Value;
        }
        
        //----------------------------------------------------------------------
        public void SaveCtMemvar(CellCollection cells)
        {
            if (CtSeletedCells == null) CtSeletedCells = new object[cells.Count];
            for (int i = 0; i < CtSeletedCells.Length; i++)
                CtSeletedCells[i] = cells[i].Value;
        }

        //----------------------------------------------------------------------
        private string AddParameter(SqlCommand cmd, object value)
        {
            // Names follow the number of parameters already on the command, so they run @p0, @p1
            // and so on. A null value becomes DBNull so it is sent as SQL NULL.
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }

        //----------------------------------------------------------------------
        public void UpdatePhChanged(CellCollection cells)
        {
            // Without a snapshot nothing is written.
            if (PhSeletedCells == null) return;

            int len = cells.Count;
            SqlCommand cmd = new SqlCommand();

            // The key parameter is added first, so it is always @p0 and the SET parameters start
            // at @p1.
            string where = "stt_rec = " + AddParameter(cmd, cells["stt_rec"].Value);

            string expr = "";
            object oOld, oNew;
            Type type;
            string field = "";
            oOld = oNew = "";
            try
            {
                for (int i = 0; i < len; i++)
                {
                    oOld = PhSeletedCells[i];
                    oNew = cells[i].Value;
                    field = cells[i].Field.Name;
                    type = cells[i].Field.DataType;

                    // tag is never written, and other fields that are null both before and after
                    // are skipped. tien and tien_nt are always included: 0 when both old and new
                    // are null, otherwise their current value or NULL.
                    if ((oOld == null && oNew == null) || field == "tag")
                    {
                        if (field == "tien" || field == "tien_nt") expr += "," + field + "=0";
                    }
                    else if (oOld == null || !oOld.Equals(oNew) ||
                            (field == "tien" || field == "tien_nt"))
                    {
                        if (oNew != null && !(oNew is DBNull))
                        {
                            // Dates are written without their time part.
                            if (type == typeof(DateTime))
                                expr += "," + field + "=" + AddParameter(cmd, ((DateTime)oNew).Date);
                            else if (type == typeof(Int32) || type == typeof(Decimal) || type == typeof(Double))
                            {
                                // A numeric cell whose text is blank is written as 0 rather than
                                // its value.
                                string s = oNew.ToString().Trim();
                                expr += "," + field + "=" + AddParameter(cmd, s == "" ? (object)0 : oNew);
                            }
                            else
                            {
                                // Fields whose names start with so_ct are trimmed and left-padded
                                // to sizeLen, the same format CustomTextBox applies on focus loss.
                                if (field.StartsWith("so_ct"))
                                    expr += "," + field + "=" + AddParameter(cmd, oNew.ToString().Trim().PadLeft(sizeLen));
                                else
                                    expr += "," + field + "=" + AddParameter(cmd, oNew.ToString());
                            }
                        }
                        else expr += "," + field + "=NULL";
                    }
                    else
                    {
                        if (field == "tien" || field == "tien_nt") expr += "," + field + "=0";
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in the loop is shown to the user, and any fields gathered before it are
                // still written below.
                MessageBox.Show(ex.Message);
            }
            if (expr != "")
            {
                // Substring(1) drops the leading comma; e.g. ",ten=@p1,tien=@p2" becomes "UPDATE
                // dmpb SET ten=@p1,tien=@p2 WHERE stt_rec = @p0".
                expr = "UPDATE dmpb SET " + expr.Substring(1);
                expr += " WHERE " + where;
                System.Diagnostics.Debug.WriteLine(expr);
                cmd.CommandText = expr;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }
        
        //----------------------------------------------------------------------
        public void UpdateCtChanged(CellCollection cells)
        {
            if (CtSeletedCells == null) return;

            int len = cells.Count;
            SqlCommand cmd = new SqlCommand();
           
            // Detail rows are keyed by stt_rec plus stt_rec0, which take @p0 and @p1.
            string where = "stt_rec = " + AddParameter(cmd, cells["stt_rec"].Value) + " AND stt_rec0 = " + AddParameter(cmd, cells["stt_rec0"].Value);

            string expr = "";
            object oOld, oNew;
            Type type;
            string field = "";
            oOld = oNew = "";
            try
            {
                for (int i = 0; i < len; i++)
                {
                    oOld = CtSeletedCells[i];
                    oNew = cells[i].Value;
                    field = cells[i].Field.Name;
                    type = cells[i].Field.DataType;

                    // ten_tk and ten_tk2 are never written. Unlike the header update, money fields
                    // get no special handling, so only changed fields are sent.
                    if ((oOld == null && oNew == null) || field == "ten_tk" || field == "ten_tk2")
                    {
                    }
                    else if (oOld == null || !oOld.Equals(oNew))
                    {
                        if (oNew != null && !(oNew is DBNull))
                        {
                            if (type == typeof(DateTime))
                                expr += "," + field + "=" + AddParameter(cmd, ((DateTime)oNew).Date);
                            else if (type == typeof(Int32) || type == typeof(Decimal) || type == typeof(Double))
                            {
                                string s = oNew.ToString().Trim();
                                expr += "," + field + "=" + AddParameter(cmd, s == "" ? (object)0 : oNew);
                            }
                            else
                                    expr += "," + field + "=" + AddParameter(cmd, oNew.ToString());
                        }
                        else expr += "," + field + "=NULL";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            if (expr != "")
            {
                // Built the same way as the header statement, but it targets dmpb1 with the
                // two-column key.
                expr = "UPDATE dmpb1 SET " + expr.Substring(1);
                expr += " WHERE " + where;
                System.Diagnostics.Debug.WriteLine(expr);
                cmd.CommandText = expr;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }
        #endregion
    }
}
