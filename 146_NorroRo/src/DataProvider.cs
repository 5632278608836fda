/*
 * Loads, changes and acts on the entries shown in two grids through the stored procedure named by
 * Cmd.Store_proc, whose @Type parameter selects the action. GetList fetches a data set for Year,
 * with the header grid (Ph) as table 0 and the detail grid (Ct) as table 1, and builds the one-row
 * Info table that Print fills. Execute shows a period dialog, then posts, deletes, prints or
 * fetches rates for a comma-separated stt_rec list. Each Save...Memvar method snapshots a row, and
 * its Update...Changed method writes back the cells that differ, so the save must come first.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace NorroRo
{
    public class DataProvider
    {
       
        #region thuộc tính

        /// <summary>
        /// Database width of so_ct, used by UpdatePhChanged to left-pad values of fields whose
        /// names start with so_ct.
        /// </summary>
        private int sizeLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
        public DataSet DataPrint { get; private set; }

        public DataSet DataRate { get; private set; }
        
        public DataTable Ph
        {
            // Valid only after GetList has filled Data with at least two tables, which is what
            // IsValid checks.
            get { return Data.Tables[0]; }
        }

        public DataTable Ct
        {
            get { return Data.Tables[1]; }
        }
                
        public bool IsValid
        {
            get
            {
                return Data != null && Data.Tables.Count > 1;
            }
        }

        /// <summary>
        /// Cell values captured by position, so index i must line up with cells[i] in the Update
        /// methods.
        /// </summary>
        public object[] PhSeletedCells { get; set; }
        public object[] CtSeletedCells { get; set; }
        #endregion

        public DataSet Data { get; set; }

        //-------------------
        //Store Procedures parameters
        //-------------------
        public int Year { get; set; }

        public int Ky1 { get; set; }

        public int Ky2 { get; set; }

        public DataTable Info { get; set; }

        #region khởi dựng

        public DataProvider()
        {
            // Both periods start as the current month and are replaced by the M_THANG1 and
            // M_THANG2 system variables when those are not empty.
            Ky1 = Ky2 = DateTime.Today.Month;
            object p1, p2;
            // Any failure here is swallowed; a period already converted keeps its new value and
            // the other keeps the month.
            try
            {
                p1 = StartupBase.SysObj.GetSysVar("M_THANG1");
                p2 = StartupBase.SysObj.GetSysVar("M_THANG2");
                Ky1 = p1.ToString() == "" ? Ky1 : Convert.ToInt16(p1);
                Ky2 = p2.ToString() == "" ? Ky2 : Convert.ToInt16(p2);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region danh sách

        public void GetList()
        {
            // Tạo table info
            Info = new DataTable("tblInfo");
            // Info gets exactly one row so that Execute can write the print dates and document
            // number into Rows[0].
            Info.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            Info.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            Info.Columns.Add("so_ct");
            Info.Rows.Add(Info.NewRow());

            // execute store procedure
            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = Year;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "GET";
            // Replaces Data entirely, and Ph, Ct and IsValid read whatever this call returned.
            Data = StartupBase.SysObj.ExcuteReader(cmd);
        }

        string GetSo_ct(int period)
        {
            // Only header rows whose tag column is true are considered.
            var rows = Ph.Select("tag=true");
            if (!rows.Any())
                return "";
            // Builds the column name for the period, so period 3 gives so_ct03. The first tagged
            // row with a non-null value there wins, and the result is empty when no tagged row has
            // one.
            string fieldName = "so_ct" + period.ToString().Trim().PadLeft(2, '0');
            for (var i = 0; i < rows.Length; i++)
            {
                if (!(rows[i][fieldName] is DBNull))
                {
                    return rows[i][fieldName].ToString();
                }
            }
            return "";
        }
      
        #endregion

        // chạy chương trình
        public bool Execute(Modes mode, string selectedEntry)
        {
            // selectedEntry is the comma-separated stt_rec list passed as @Stt_recs; null means
            // there is nothing to act on.
            if (selectedEntry == null)
            {
                return false;
            }
            //-----------------Description
            GlctpbF4 f1 = new GlctpbF4();
            f1.Mode = mode;
            // The default caption is the Vietnamese print text; Print in Vietnamese keeps it, and
            // so does any mode not listed below.
            string desc = "In bút toán kết chuyển";
            switch (mode)
            {
                case Modes.Post:
                    if(StartupBase.M_LAN == "V")
                    {
                        desc ="Tạo bút toán kết chuyển";
                    }
                    else
                    {
                        desc ="Create";
                    }
           
                    break;
                case Modes.Delete:
                    if (StartupBase.M_LAN == "V")
                    {
                        desc ="Xoá bút toán kết chuyển";
                    }
                    else
                    {
                        desc ="Delete";
                    }
   
                    break;
                case Modes.Rate:
           
                    if (StartupBase.M_LAN == "V")
                    {
                        desc ="Tính hệ số";
                    }
                    else
                    {
                        desc ="Calculate rate";
                    }
                    break;
                case Modes.Print:
                    if (StartupBase.M_LAN != "V")
                    {
                        desc ="Print";
                    }
                    break;
            }
            f1.DisplayLanguage = StartupBase.M_LAN;
            f1.BindingSysObj = StartupBase.SysObj;
            f1.Title = LorlaNor.SysFunc.Cat_Dau(desc);

            f1.Year = Year;
            f1.Ky1 = Ky1;
            f1.Ky2 = Ky2;
       
            LorlaNor.SysFunc.LoadIcon(f1);
            // A dialog closed without a true result cancels the whole action.
            bool? traloi = f1.ShowDialog();
            if (traloi == null || traloi == false)
            {
                return false;
            }

            // The periods chosen in the dialog stay on this object and are the defaults the next
            // time the dialog opens.
            Ky1 = f1.Ky1;
            Ky2 = f1.Ky2;

            DateTime ngay_ct1 = f1.txtNgay_ct1.dValue;
            DateTime ngay_ct2 = f1.txtNgay_ct2.dValue;

            #region gán store

            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = Year;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Stt_recs", SqlDbType.VarChar).Value = selectedEntry;
        
            // The user id comes from the first row of the user table on the system object.
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = "";
            #endregion


            // The same command object serves every branch. Each branch adds @Type last, and Post
            // changes its value between the CHECK and NEW calls.
            switch (mode)
            {
                case Modes.Post:
                    //check kiểm tra hệ số bắt buộc phải nhập
                    if (!DaNhaphs(Ky1, Ky2, selectedEntry))
                    {
                        return false;
                    }
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "CHECK";
                    DataSet data = StartupBase.SysObj.ExcuteReader(cmd);
                    System.Windows.Clipboard.SetText(StartupBase.SysObj.SqlString(cmd));
                    // A first cell equal to 1 in the CHECK result means entries for these periods
                    // already exist, and the user must confirm posting again, with No as the
                    // default answer.
                    if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0 && (int)data.Tables[0].Rows[0][0] == 1)
                    {
                        if (ExMessageBox.Show(405, StartupBase.SysObj, "Các bút toán kết chuyển như vậy đã có. Có kết chuyển lại không?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                        {
                            return false;
                        }
                    }

                    // Only the value changes, so NEW runs with exactly the same year, periods,
                    // entries and user as the check.
                    cmd.Parameters["@Type"].Value = "NEW";
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    return true;

                case Modes.Delete:
                    // Deletion needs explicit confirmation, and No is the default button.
                    if (ExMessageBox.Show(410, StartupBase.SysObj, "Có chắc chắn xoá không?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                    {
                        return false;
                    }
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "DEL";
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    return true;

                case Modes.Print:
                    // Info must already exist, so GetList has to have run first; the dialog dates
                    // and GetSo_ct(Ky1) fill its single row.
                    Info.Rows[0]["ngay_ct1"] = ngay_ct1;
                    Info.Rows[0]["ngay_ct2"] = ngay_ct2;
                    Info.Rows[0]["so_ct"] = GetSo_ct(Ky1);
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "PRINT";
                    DataPrint = StartupBase.SysObj.ExcuteReader(cmd);
                    // No result table means failure without a message; an empty first table shows
                    // a message instead, and both cases return false.
                    if (DataPrint == null || DataPrint.Tables.Count == 0) { return false; }
                    if (DataPrint.Tables[0].Rows.Count == 0)
                    {
                        ExMessageBox.Show(415, StartupBase.SysObj, "Không có số liệu trong báo cáo!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                    return true;

                case Modes.Rate:
                    cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "RATE";
                    DataRate = StartupBase.SysObj.ExcuteReader(cmd);

                    // Copies the returned rates into the detail rows for the end period; Ky2 = 7
                    // gives the column heso07.
                    RefreshHs(string.Format("heso{0:00}", Ky2));
                    
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For each stt_rec in entries, filters Ct to its rows, stores the StartUp.ToDec value of
        /// the rate column back in each row and sums it. An entry with no detail rows, or whose
        /// rates add up to 0, shows a message and returns false at once, leaving later entries
        /// unchecked; rates 0.6 and 0.4 total 1 and pass.
        /// </summary>
        private bool DaNhaphs(int ky1, int ky2, string entries)
        {
            var fieldHs = string.Format("heso{0:00}", ky2);
            var items = entries.Split(',');
            decimal hs = 0;
            decimal total = -1;
            var dv = new DataView(Ct)
            {
                Sort = "stt_rec"
            };
            foreach (var item in items)
            {
                dv.RowFilter = string.Format("stt_rec = '{0}'", item);
                total = 0;
                foreach (DataRowView dr in dv)
                {
                    // Writing back stores the converted value in Ct as well as adding it to the
                    // total.
                    dr[fieldHs] = hs = StartUp.ToDec(dr[fieldHs]);
                    total = total + hs;
                }
                if (total == 0)
                {
                    // thông báo
                    ExMessageBox.Show(420, StartupBase.SysObj, "Chưa khai báo hệ số kết chuyển!", "",
                                                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Sets ma_dvcs on every header row whose stt_rec is in the comma-separated list. FindRows
        /// relies on the view being sorted by stt_rec, and values with no row are skipped.
        /// </summary>
        void UpdateDvcs(string entries, string ma_dvcs)
        {
            var items = entries.Split(',');

            var dv = new DataView(Ph)
            {
                Sort = "stt_rec"
            };
            DataRowView[] drs;
            foreach (var item in items)
            {
                drs = dv.FindRows(item);
                if (drs != null && drs.Any())
                {
                    foreach (DataRowView dr in drs)
                    {
                        dr["ma_dvcs"] = ma_dvcs;
                    }
                }
            }
        }

        bool IsStt_rec(string s1, string s2)
        {
            var result = s1 == s2;
            return result;
        }

        /// <summary>
        /// For each row returned by RATE, copies fieldHs to the first Ct row with the same stt_rec
        /// and stt_rec0; rows with no match are ignored. Returns at once when RATE gave no rows.
        /// </summary>
        void RefreshHs(string fieldHs)
        {
            if (DataRate == null || DataRate.Tables.Count == 0 || DataRate.Tables[0].Rows.Count == 0)
                return;
            var rowFilter = "stt_rec = '{0}' AND stt_rec0 = '{1}'";
            DataRow[] drs;
            foreach (DataRow dr in DataRate.Tables[0].Rows)
            {
                drs = Ct.Select(String.Format(rowFilter, dr["stt_rec"], dr["stt_rec0"]));
                if (drs != null && drs.Any())
                {
                    drs[0][fieldHs] = dr[fieldHs];
                }
            }
            // Marks the copied rates as unchanged, so they do not count as pending edits in Ct.
            Ct.AcceptChanges();
        }

        #region luu thay đổi datagrid

        /// <summary>
        /// Snapshot of a header row before editing. The array is sized from the first row seen and
        /// then reused, so later calls copy by that length.
        /// </summary>
        public void SavePhMemvar(CellCollection cells)
        {
            if (PhSeletedCells == null)
            {
                PhSeletedCells = new object[cells.Count];
            }

            for (var i = 0; i < PhSeletedCells.Length; i++)
            {
                PhSeletedCells[i] = cells[i].Value;
            }
        }

        public void SaveCtMemvar(CellCollection cells)
        {
            if (CtSeletedCells == null)
            {
                CtSeletedCells = new object[cells.Count];
            }

            for (var i = 0; i < CtSeletedCells.Length; i++)
            {
                CtSeletedCells[i] = cells[i].Value;
            }
        }

        /// <summary>
        /// Compares each current cell value with the snapshot from SavePhMemvar and builds one
        /// parameterised UPDATE of dmpbvv for that header row, keyed by stt_rec. Without a snapshot
        /// nothing is written.
        /// </summary>
        public void UpdatePhChanged(CellCollection cells)
        {
            if (PhSeletedCells == null) { return; }
            // Prepare update data
            var h = cells.Count;

            var cmd = new SqlCommand();
            var filter = "stt_rec = @stt_rec";
            cmd.Parameters.AddWithValue("@stt_rec", cells["stt_rec"].Value ?? "");
            String update = "";
            var dataValue = new object();
            object dataOldValue;
            Type fieldType;
            String fieldName = "";
            dataValue = dataOldValue = "";
            try
            {
                for (var i = 0; i < h; i++)
                {
                    dataValue = PhSeletedCells[i];
                    dataOldValue = cells[i].Value;
                    fieldName = cells[i].Field.Name;
                    fieldType = cells[i].Field.DataType;			// System.Type

                    // Cells that are null in both the snapshot and the grid are skipped, and so is
                    // the tag column; tien is the exception and is written as 0 when both are
                    // null.
                    if ((dataValue == null && dataOldValue == null) || fieldName == "tag")
                    {
                        if (fieldName == "tien") // check reset ve null
                            update += "," + fieldName + "=0";
                        continue;
                    }

                    // tien is always written, changed or not; other fields are written only when
                    // the snapshot is null or differs from the current value.
                    if (dataValue == null || !dataValue.Equals(dataOldValue)  || fieldName == "tien")
                    {
                        // The current value decides what is stored: null or DBNull becomes SQL
                        // NULL, and anything else goes in a parameter named @p plus the cell
                        // index, such as @p4.
                        if (dataOldValue != null && dataOldValue!= DBNull.Value)
                        {
                            var paramName = "@p" + i;
                            if (fieldType == typeof(DateTime))
                            {
                                update += "," + fieldName + "=" + paramName;
                                // Only the date part is stored, so a time of day in the cell is
                                // dropped.
                                cmd.Parameters.AddWithValue(paramName, ((DateTime)dataOldValue).Date);
                            }
                            else if (fieldType == typeof(int) || fieldType == typeof(decimal) || fieldType == typeof(double))
                            {
                                String tmpStr = dataOldValue.ToString().Trim();
                                // A blank numeric cell is sent as 0 instead of an empty string.
                                object numValue = tmpStr == "" ? (object)0 : dataOldValue;
                                update += "," + fieldName + "=" + paramName;
                                cmd.Parameters.AddWithValue(paramName, numValue);
                            }
                            else if (fieldName.StartsWith("so_ct"))
                            {
                                update += "," + fieldName + "=" + paramName;
                                // Document numbers are stored right-aligned to the so_ct width,
                                // the same way CustomTextBox pads them when it loses focus.
                                cmd.Parameters.AddWithValue(paramName, dataOldValue.ToString().Trim().PadLeft(sizeLen));
                            }
                            else
                            {
                                update += "," + fieldName + "=" + paramName;
                                cmd.Parameters.AddWithValue(paramName, dataOldValue.ToString());
                            }
                        }
                        else
                        {
                            update += "," + fieldName + "=NULL";
                        }
                    }
                    else if (fieldName == "tien")
                    {
                        update += "," + fieldName + "=0";
                    }
                }
            }
            catch (Exception e)
            {
                // An error partway through the loop is only shown; the assignments built before it
                // still run below.
                MessageBox.Show(e.Message);
            }

            if (update != "")
            {
                // Substring(1) drops the leading comma, so one changed field f at index 2 gives
                // "UPDATE dmpbvv SET f=@p2 WHERE stt_rec = @stt_rec".
                update = "UPDATE dmpbvv SET " + update.Substring(1);
                update += " WHERE " + filter;

                cmd.CommandText = update;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Same compare-and-write as UpdatePhChanged, but for a detail row of dmpb1vv keyed by
        /// stt_rec and stt_rec0. It has no tag, tien or so_ct rules, and it never writes ten_tk or
        /// ten_tk2.
        /// </summary>
        public void UpdateCtChanged(CellCollection cells)
        {
            if (CtSeletedCells == null) { return; }
            // Prepare update data
            var h = cells.Count;

            var cmd = new SqlCommand();
            var filter = "stt_rec = @stt_rec AND stt_rec0 = @stt_rec0";
            cmd.Parameters.AddWithValue("@stt_rec", cells["stt_rec"].Value ?? "");
            cmd.Parameters.AddWithValue("@stt_rec0", cells["stt_rec0"].Value ?? "");
            var update = "";
            var dataValue = new object();
            object dataOldValue;
            Type fieldType;
            String fieldName = "";
            dataValue = dataOldValue = "";
            try
            {
                for (var i = 0; i < h; i++)
                {
                    dataValue = CtSeletedCells[i];
                    dataOldValue = cells[i].Value;
                    fieldName = cells[i].Field.Name;
                    fieldType = cells[i].Field.DataType;			// System.Type

                    if ((dataValue == null) && (dataOldValue == null)) { continue; }
                    if ((fieldName == "ten_tk") || (fieldName == "ten_tk2")) { continue; } // Do not change

                    // Only equal non-null values are skipped; a null snapshot with a value now in
                    // the grid is written.
                    if (dataValue != null && dataValue.Equals(dataOldValue)) { continue; }

                    if (dataOldValue != null && dataOldValue != DBNull.Value)
                    {
                        var paramName = "@p" + i;
                        if (fieldType == typeof(DateTime))
                        {
                            update += "," + fieldName + "=" + paramName;
                            cmd.Parameters.AddWithValue(paramName, ((DateTime)dataOldValue).Date);
                        }
                        else if (fieldType == typeof(int) || fieldType == typeof(decimal) || fieldType == typeof(double))
                        {
                            String tmpStr = dataOldValue.ToString().Trim();
                            object numValue = tmpStr == "" ? (object)0 : dataOldValue;
                            update += "," + fieldName + "=" + paramName;
                            cmd.Parameters.AddWithValue(paramName, numValue);
                        }
                        else
                        {
                            update += "," + fieldName + "=" + paramName;
                            cmd.Parameters.AddWithValue(paramName, dataOldValue.ToString());
                        }
                    }
                    else
                    {
                        update += "," + fieldName + "=NULL";
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            if (update != "")
            {
                update = "UPDATE dmpb1vv SET " + update.Substring(1);
                update += " WHERE " + filter;

                cmd.CommandText = update;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }
        #endregion
    }
}
