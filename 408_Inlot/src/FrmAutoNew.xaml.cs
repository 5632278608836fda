/*
 * Lets the user generate and save new lot codes for the items of a receipt. The caller fills the
 * header through LoadDataPh, then passes its detail table to LoadDataCt. LoadDataCt asks the
 * InlotAutoAddLot procedure about the items that have no lot number and adds one grid row to tblct
 * per result, numbering each code with GetLotID and the M_AUTO_LOT option. LoadDataCt needs
 * txtNgay_ct to hold a date first, since codes, names and dates all derive from it. On OK the grid
 * rows are validated, checked against existing dmlot pairs and inserted, and each detail row
 * without lot_nbr then takes its item's new lot code and expiry date.
 */
namespace Inlot
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors;

    using JalroTra;
    using JalroTra.ControlLib;

    using LorlaNor;

    public partial class FrmAutoNew
    {
        #region Data Section

        /// <summary>
        /// Resource object looked up from the XAML; the constructor sets its Value to true only
        /// when the trimmed language code is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Grid table of new dmlot rows, with dmlot's column schema; everything shown in GrdCt and
        /// inserted on OK comes from here.
        /// </summary>
        private DataTable tblct;
        /// <summary>
        /// The caller's detail table, set by LoadDataCt and updated in place on OK; while it is
        /// null, OK does nothing.
        /// </summary>
        private DataTable datact;
        #endregion

        #region Khoi tao
        public FrmAutoNew()
        {
            InitializeComponent();

            // The resource exists only once InitializeComponent has loaded the XAML, so this
            // lookup must come after it.
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Trim().Equals("V");

            // tblct must exist before the grid is bound to its view on the next line.
            InitData();

            GrdCt.DataSource = tblct.DefaultView;            
        }

        private void InitData()
        {
            // WHERE 1 = 0 returns no rows but the full dmlot column list, so tblct starts empty
            // with exactly the columns the INSERT later reads.
            tblct = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT * FROM dmlot WHERE 1 = 0")).Tables[0];

            // Column defaults apply to every NewRow, so rows from LoadDataCt and NewRowCt get
            // status "1" and the first unit's ma_dvcs without setting them.
            tblct.Columns["status"].DefaultValue = "1";
            tblct.Columns["ma_dvcs"].DefaultValue = StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
        }
        #endregion

        #region Nhan gia tri ban dau cua form Phieu nhap kho
        /// <summary>
        /// Copies header values from the first row of the view only; each control is set just when
        /// its column is present, and the name column is chosen by language.
        /// </summary>
        public void LoadDataPh(DataTable tbl)
        {
            if (tbl.Columns.Contains("ma_kh")) txtma_kh.Text = tbl.DefaultView[0]["ma_kh"].ToString().Trim();
            if (tbl.Columns.Contains("ten_kh") && StartupBase.M_LAN == "V") lblTen_kh.Text = tbl.DefaultView[0]["ten_kh"].ToString().Trim();
            if (tbl.Columns.Contains("ten_kh2") && StartupBase.M_LAN == "E") lblTen_kh.Text = tbl.DefaultView[0]["ten_kh2"].ToString().Trim();
            if (tbl.Columns.Contains("ngay_ct")) txtNgay_ct.Value = tbl.DefaultView[0]["ngay_ct"];
            if (tbl.Columns.Contains("so_ct")) txtSo_ct.Text = tbl.DefaultView[0]["so_ct"].ToString();
        }

        public void LoadDataCt(DataTable tbl)
        {
            // A null table, an unset receipt date or no item lacking a lot each leave the grid and
            // datact unchanged.
            if (tbl == null) return;
            
            DateTime ngay_nhap = txtNgay_ct.dValue;
            if (ngay_nhap == default(DateTime)) return;

            // Comma list of items whose lot_nbr is blank; rows "A" (blank) and "B" (lot "L1") give
            // "A", and two blank rows "A" and "C" give "A,C".
            string ma_vts = string.Join(",", tbl.DefaultView.Cast<DataRowView>().Where(a => a["lot_nbr"].ToString().Trim() == "").Select(x => x["ma_vt"].ToString().Trim()).ToArray());

            if (ma_vts == "") return;

            // Stored only after the early returns, so OK stays inert when no row needed a lot.
            datact = tbl;
           
            // Lay dorsarel thuc lot
            string lot_format = StartupBase.SysObj.GetOption("M_AUTO_LOT").ToString().Trim();

            // Each result row is read for ma_vt, a seed ma_lot, kieu_lot, vd_sp and tg_bh.
            SqlCommand cmd = new SqlCommand("EXEC [dbo].[InlotAutoAddLot] @ngay_nhap, @Ma_vts");
            cmd.Parameters.Add("@ngay_nhap", SqlDbType.SmallDateTime).Value = ngay_nhap;
            cmd.Parameters.Add("@Ma_vts", SqlDbType.VarChar).Value = ma_vts;
            DataSet dst = StartupBase.SysObj.ExcuteReader(cmd);
            DataRow newrow;
            foreach (DataRowView data in dst.Tables[0].DefaultView)
            {
                newrow = tblct.NewRow();

                newrow["ma_vt"] = data["ma_vt"];
                newrow["ngay_lot"] = txtNgay_ct.Value;
                newrow["ngay_sx"] = txtNgay_ct.Value;
                // The procedure's ma_lot is the seed; GetLotID continues numbering after the
                // digits it holds.
                newrow["ma_lot"] = GetLotID(newrow["ma_vt"].ToString().Trim(), data["ma_lot"].ToString().Trim(), lot_format, ngay_nhap);
                newrow["ten_lot"] = string.Format("Lô {0} ngày nhập {1:dd-MM-yyyy}", newrow["ma_lot"], ngay_nhap);
                newrow["ten_lot2"] = string.Format("Lot {0} date {1:dd-MM-yyyy}", newrow["ma_lot"], ngay_nhap);

                string kieu_lot = data["kieu_lot"].ToString().Trim();
                // Only kind "1" gets dates here, counted in days from the receipt date: vd_sp 180
                // puts ngay_sd 180 days after ngay_nhap; other kinds leave both columns empty.
                if (kieu_lot == "1")
                {
                    decimal vd_sp = (decimal)data["vd_sp"];
                    decimal tg_bh = (decimal)data["tg_bh"];
                    newrow["ngay_sd"] = ngay_nhap.AddDays((double)vd_sp);
                    newrow["ngay_bh"] = ngay_nhap.AddDays((double)tg_bh);
                }

                tblct.Rows.Add(newrow);
            }
            
        }
        /// <summary>
        /// Sinh mã lô theo công thức lo_ma
        /// </summary>
        /// <param name="format">Công thức sinh lô</param>
        public static string GetLotID(string ma_vt, string ma_lot, string format, DateTime ngay_nhap)
        {
            #region thanh lap dorsarel thuc lo_ma
            // Each placeholder count is the length lost when that character is removed; "LT####"
            // gives index 2 and index_max 4, with no d, m or y.
            int index = format.IndexOf('#');
            int index_max = format.Length - format.Replace("#", "").Length;
            int indexd = format.IndexOf('d');
            int indexd_max = format.Length - format.Replace("d", "").Length;
            int indexm = format.IndexOf('m');
            int indexm_max = format.Length - format.Replace("m", "").Length;
            int indexy = format.IndexOf('y');
            int indexy_max = format.Length - format.Replace("y", "").Length;
            int indexStart = 1;
            
            // The seed's characters at the '#' positions give the start: seed "LT0041" yields
            // "0041", so counting starts at 42. A shorter seed keeps 1; digits that fail to parse
            // make TryParse set indexStart to 0.
            if (ma_lot.Length >= index + index_max)
            {
                if (int.TryParse(ma_lot.Substring(index, index_max), out indexStart))
                    indexStart ++;
            }
            #endregion

            // The same command is reused for every try; only @Ma_lot changes.
            SqlCommand cmd = new SqlCommand("SELECT ma_lot FROM dmlot WHERE ma_vt = @Ma_vt AND ma_lot = @Ma_lot");
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt;
            cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = ma_lot;
            
            string Ma_lot_check = "";
            // Loops until a candidate is not yet in dmlot for this item, taking the next number on
            // each pass.
            while (Ma_lot_check == "")
            {
                // Pads to the '#' count: with four '#', 42 becomes "0042"; a longer number such as
                // 10000 is kept whole.
                string code = string.Format("{0:" + new string('0', index_max) + "}", indexStart++);
                string day = ngay_nhap.Day.ToString().PadLeft(indexd_max, '0');
                string month = ngay_nhap.Month.ToString().PadLeft(indexm_max, '0');
                string year = ngay_nhap.Year.ToString().PadLeft(indexy_max, '0');
                
                // Day and month are only padded, but the year is cut to its last digits, so "yy"
                // keeps the last two digits of a four-digit year.
                if (year.Length > indexy_max)
                    year = year.Substring(year.Length - indexy_max, indexy_max);

                // Each Replace matches one run of exactly that many characters, so placeholders of
                // a kind must stand together; '#' is replaced first, then d, m and y.
                Ma_lot_check = format.Replace(new string('#', index_max), code);

                if (indexd_max > 0)
                    Ma_lot_check = Ma_lot_check.Replace(new string('d', indexd_max), day);

                if (indexm_max > 0)
                    Ma_lot_check = Ma_lot_check.Replace(new string('m', indexm_max), month);

                if (indexy_max > 0)
                    Ma_lot_check = Ma_lot_check.Replace(new string('y', indexy_max), year);

                cmd.Parameters["@Ma_lot"].Value = Ma_lot_check;
                var ret = StartupBase.SysObj.ExcuteScalar(cmd);
                // Any non-blank result means the code is taken; clearing the candidate sends the
                // loop on to the next number.
                if (ret != null && ret.ToString().Trim() != "")
                    Ma_lot_check = "";
            }

            return Ma_lot_check;
        }
        #endregion

        #region Control event
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GrdCt.Focus();
        }

        /// <summary>
        /// Validates the grid, saves new lots and copies them back to the caller's detail rows; the
        /// dialog stays open on any failure.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (datact == null) return;
            // Check loi nhap lieu
            if (!checkValid())
            {
                return;
            }

            for (int i = 0; i < GrdCt.Records.Count; i++)
            {
                DataRecord datarow = GrdCt.Records[i] as DataRecord;

                string ma_lot = datarow.Cells["ma_lot"].Value.ToString().Trim();
                string ten_lot = datarow.Cells["ten_lot"].Value.ToString().Trim();
                string ngay_lot = datarow.Cells["ngay_lot"].Value.ToString().Trim();

                // ma_lot is checked before ten_lot, so at most one of those messages shows, while
                // a missing ngay_lot adds its own, and the cell set last stays active.
                if (ma_lot == "" || ten_lot == "" || string.IsNullOrEmpty(ngay_lot))
                {
                    if (ma_lot == "")
                    {
                        GrdCt.ActiveCell = datarow.Cells["ma_lot"];
                        ExMessageBox.Show(1715, StartupBase.SysObj, "Chưa vào mã lô!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else if (ten_lot == "")
                    {
                        GrdCt.ActiveCell = datarow.Cells["ten_lot"];
                        ExMessageBox.Show(1615, StartupBase.SysObj, "Chưa vào tên lô!", "", MessageBoxButton.OK,
                                          MessageBoxImage.Asterisk);
                    }

                    if (string.IsNullOrEmpty(ngay_lot))
                    {
                        GrdCt.ActiveCell = datarow.Cells["ngay_lot"];
                        ExMessageBox.Show(16195, StartupBase.SysObj, "Chưa vào ngày nhập!", "", MessageBoxButton.OK,
                                          MessageBoxImage.Asterisk);
                    }

                    // Focus goes back to the grid after the message box has closed and the current
                    // event has finished.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        GrdCt.Focus();
                    }));
                    return;
                }
            }

            // Lazy sequence over tblct, enumerated again by each FirstOrDefault below.
            IEnumerable<DataRow> dts = tblct.Rows.Cast<DataRow>();


            // A non-null result holds pairs already in dmlot and nothing was inserted; null means
            // the rows were inserted or there were none.
            DataSet ds = InsertToDmlot();
            if (ds != null)
            {
                // da co
                ExMessageBox.Show(35, StartupBase.SysObj, "Mã lô đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            foreach (DataRow row in datact.Rows)
            {
                var ma_vt = row["ma_vt"].ToString().Trim();
                // The first generated row for the item supplies the values.
                var dt = dts.FirstOrDefault(a => a["ma_vt"].ToString().Trim() == ma_vt);
                if (dt == null) continue;

                // Rows that already carry a lot number keep it.
                if (row["lot_nbr"].ToString().Trim() != "") continue;

                row["lot_nbr"] = dt["ma_lot"];
                row["han_sd_lot"] = dt["ngay_sd"];
            }
            // Closes the dialog with a true result for the caller.
            DialogResult = true;
        }
         
        /// <summary>
        /// Checks all grid rows for existing (ma_vt, ma_lot) pairs and, only if none exist, inserts
        /// every row in one batch.
        /// </summary>
        private DataSet InsertToDmlot()
        {

            // Runs before the rows are read, so whatever it writes into tblct goes into the
            // inserted search values.
            if (tblct.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, Inlot.StartUp.sqlTableName, ref tblct);

            string date = string.Format("{0:yyyyMMdd}", DateTime.Now.Date);
            // "hh" gives 12-hour hours with no AM/PM marker.
            string time = string.Format("{0:hh:mm:ss}", DateTime.Now);
            string M_User_Id = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString().Trim();
            string M_User_Name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            string format = "INSERT INTO dmlot(ma_vt, ma_lot, ten_lot, ten_lot2, ngay_lot, ngay_sx, ngay_bh, ngay_sd, status, search, date, time, [user_id], date0, time0, [user_id0], user_name, user_name0, ma_dvcs)";
            string sqlcheck = "";

            // These four values are shared by all rows, so they are added once rather than per
            // row.
            SqlCommand insertCmd = new SqlCommand();
            insertCmd.Parameters.Add("@date", SqlDbType.VarChar).Value = date;
            insertCmd.Parameters.Add("@time", SqlDbType.VarChar).Value = time;
            insertCmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = M_User_Id;
            insertCmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = M_User_Name;
            SqlCommand checkCmd = new SqlCommand();
            
            // The lambda adds parameters to both commands and extends sqlcheck; ToArray runs it,
            // so this must finish before sqlcheck is completed below.
            string[] sqls = tblct.Rows.Cast<DataRow>().Select((x, i) =>
            {
                object ngay_lot = DBNull.Value;
                object ngay_sx = DBNull.Value;
                object ngay_bh = DBNull.Value;
                object ngay_sd = DBNull.Value;

                // Dates go as yyyyMMdd strings; an empty date stays DBNull and is stored as NULL.
                if (x["ngay_lot"] != DBNull.Value) ngay_lot = string.Format("{0:yyyyMMdd}", x["ngay_lot"]);
                if (x["ngay_sx"] != DBNull.Value) ngay_sx = string.Format("{0:yyyyMMdd}", x["ngay_sx"]);
                if (x["ngay_bh"] != DBNull.Value) ngay_bh = string.Format("{0:yyyyMMdd}", x["ngay_bh"]);
                if (x["ngay_sd"] != DBNull.Value) ngay_sd = string.Format("{0:yyyyMMdd}", x["ngay_sd"]);

                // Row index suffix keeps names unique: row 0 uses @ma_vt0, row 1 @ma_vt1.
                string n = i.ToString();
                insertCmd.Parameters.Add("@ma_vt" + n, SqlDbType.VarChar).Value = x["ma_vt"].ToString();
                insertCmd.Parameters.Add("@ma_lot" + n, SqlDbType.VarChar).Value = x["ma_lot"].ToString();
                insertCmd.Parameters.Add("@ten_lot" + n, SqlDbType.NVarChar).Value = x["ten_lot"].ToString();
                insertCmd.Parameters.Add("@ten_lot2" + n, SqlDbType.NVarChar).Value = x["ten_lot2"].ToString();
                insertCmd.Parameters.Add("@ngay_lot" + n, SqlDbType.VarChar).Value = ngay_lot;
                insertCmd.Parameters.Add("@ngay_sx" + n, SqlDbType.VarChar).Value = ngay_sx;
                insertCmd.Parameters.Add("@ngay_bh" + n, SqlDbType.VarChar).Value = ngay_bh;
                insertCmd.Parameters.Add("@ngay_sd" + n, SqlDbType.VarChar).Value = ngay_sd;
                insertCmd.Parameters.Add("@status" + n, SqlDbType.VarChar).Value = x["status"].ToString();
                insertCmd.Parameters.Add("@search" + n, SqlDbType.VarChar).Value = x["search"].ToString();
                insertCmd.Parameters.Add("@ma_dvcs" + n, SqlDbType.VarChar).Value = x["ma_dvcs"].ToString();

                var sql = "@ma_vt" + n + ", @ma_lot" + n + ", @ten_lot" + n + ", @ten_lot2" + n + ", @ngay_lot" + n + ", @ngay_sx" + n + ", @ngay_bh" + n + ", @ngay_sd" + n + ", @status" + n + ", @search" + n;

                // The shared values fill both the change columns and the "0" creation columns,
                // giving 19 values for the 19 listed columns.
                sql += ", @date, @time, @user_id, @date, @time, @user_id, @user_name, @user_name";
                sql = sql + ", @ma_dvcs" + n;

                sql = format + "VALUES(" + sql + ");\n";

                checkCmd.Parameters.Add("@ma_vt" + n, SqlDbType.VarChar).Value = x["ma_vt"].ToString();
                checkCmd.Parameters.Add("@ma_lot" + n, SqlDbType.VarChar).Value = x["ma_lot"].ToString();

                // Each pair is loaded into the temp table so all rows can be checked in one query.
                sqlcheck += "INSERT INTO #ds(ma_vt, ma_lot)";
                sqlcheck += "\n VALUES(@ma_vt" + n + ", @ma_lot" + n + ");\n";

                return sql;
            }).ToArray();
           string exInsert = string.Join("\n", sqls);
            
           // SELECT INTO with WHERE 1 = 0 creates #ds with dmlot's column types and no rows; it is
           // put in front so the table exists before the inserts.
           sqlcheck = "SELECT ma_vt, ma_lot INTO #ds FROM dmlot WHERE 1 = 0;\n" + sqlcheck;

           // Returns the pairs that already exist in dmlot; the temp table is dropped at the end
           // of the same batch.
           sqlcheck += "\n" + "SELECT ma_vt, ma_lot FROM #ds a WHERE EXISTS(SELECT 1 FROM dmlot b WHERE a.ma_vt = b.ma_vt AND a.ma_lot = b.ma_lot)";
           sqlcheck += "\n" + "DROP TABLE #ds";

           checkCmd.CommandText = sqlcheck;
           DataSet okDs = StartupBase.SysObj.ExcuteReader(checkCmd);
           if (okDs.Tables[0].Rows.Count > 0)
               return okDs;

            // With no grid rows there is nothing to insert.
            if (string.IsNullOrEmpty(exInsert)) return null;
            insertCmd.CommandText = exInsert;
            StartupBase.SysObj.ExcuteNonQuery(insertCmd);

            return null;
        }

        /// <summary>
        /// When focus is on a TextBoxAutoComplete (exact type only), its parent control's
        /// lost-focus check must pass before the form continues.
        /// </summary>
        public bool checkValid()
        {
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt.ParentControl != null)
                    if (!txt.ParentControl.CheckLostFocus())
                        return false;
            }
            return true;
        }


        /// <summary>
        /// Acts only while the grid has an active cell; ma_vt handles a blank entry and ngay_sx
        /// recomputes the expiry dates.
        /// </summary>
        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (GrdCt.ActiveCell != null)
            {
                CellCollection cells = e.Cell.Record.Cells;
                switch (e.Cell.Field.Name)
                {
                    case "ma_vt":
                        {
                            // A null editor value is ignored; only DBNull or blank text reaches
                            // the prompt below.
                            if (e.Editor.Value == null) return;
                            AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(e.Editor as ControlHostEditor);
                            DataRecord activeRecord = GrdCt.ActiveRecord as DataRecord;
                            DataRowView dataRowViews = activeRecord.DataItem as DataRowView;

                            if (e.Editor.Value is DBNull || string.IsNullOrEmpty(e.Editor.Value.ToString().Trim()))
                            {
                                // Asks whether to keep entering; the default answer is No.
                                var result = ExMessageBox.Show(795, StartupBase.SysObj, "Có nhập tiếp không?", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                                if (result == MessageBoxResult.No)
                                {
                                    if (activeRecord != null)
                                    {
                                        int iProductRowIndex = 0;
                                        int iCellIndex = 0;

                                        Cell activeCell = GrdCt.ActiveCell;

                                        iProductRowIndex = activeRecord.Index;
                                        if (activeRecord.Index == 0)
                                        {
                                            // Only row in grid
                                            if (GrdCt.Records.Count == 1)
                                                GrdCt_AddNewRecord(null, null);
                                        }
                                        else if (activeRecord.Index == GrdCt.Records.Count - 1)
                                        {
                                            // Last row in grid
                                            iProductRowIndex = activeRecord.Index - 1;
                                        }

                                        // Read before edit mode ends, since discarding the edit
                                        // can change the active cell.
                                        iCellIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                                        if (iCellIndex >= 0)
                                        {
                                            // The blank row is removed from tblct itself and
                                            // changes are accepted, so it leaves the grid and is
                                            // never inserted.
                                            tblct.Rows.Remove(dataRowViews.Row);
                                            tblct.AcceptChanges();

                                            if (GrdCt.Records.Count > 0)
                                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                        }

                                    }
                                            // Focus moves to OK once the grid has processed the
                                            // removal.
                                            Dispatcher.BeginInvoke((Action)(() =>
                                                {
                                                    GridOkCancel.pnlButton.btnOk.Focus();
                                                }), DispatcherPriority.Background);
                                }
                                else
                                {
                                    // Deferred so the lookup grid reopens and editing restarts on
                                    // the same cell after the grid has ended edit mode.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                                    {
                                        txt.IsShowGrid = true;
                                        GrdCt.ActiveCell = e.Cell;
                                        GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                    }));
                                }
                                return;
                            }
                        }
                        break;
                    case "ngay_sx":
                            TinhNgaysd(e);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Recomputes ngay_sd and ngay_bh from the production date using the item data found by the
        /// row's ma_vt lookup box.
        /// </summary>
        private void TinhNgaysd(EditModeEndedEventArgs e)
        {
            CellValuePresenter cellValuePresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_vt"]);
            AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellValuePresenter.Editor as ControlHostEditor);

            if (txt == null) return;
            // Runs the lookup so RowResult holds the current item's record.
            txt.SearchInit();
            if (txt.RowResult == null) return;

            string kieu_lot = txt.RowResult["kieu_lot"].ToString().Trim();
            // Kind "2" keeps its dates; any other kind is recomputed, unlike LoadDataCt, which
            // fills dates only for kind "1".
            if (kieu_lot == "2") return;

            DataRowView row = e.Cell.Record.DataItem as DataRowView;
            if (row["ngay_sx"] == DBNull.Value) return;
            DateTime ngay_sx = (DateTime)row["ngay_sx"];
            if (ngay_sx == default(DateTime)) return;

            decimal vd_sp = (decimal)txt.RowResult["vd_sp"];
            decimal tg_bh = (decimal)txt.RowResult["tg_bh"];
            // Counted in days: production date plus vd_sp 30 gives an expiry 30 days later;
            // ngay_bh uses tg_bh the same way.
            e.Cell.Record.Cells["ngay_sd"].Value = ngay_sx.AddDays((double)vd_sp);
            e.Cell.Record.Cells["ngay_bh"].Value = ngay_sx.AddDays((double)tg_bh);
        }

        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// After a deletion focus moves to OK, deferred until the grid has processed it.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }), DispatcherPriority.Background);
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            Cell activeCell = GrdCt.ActiveCell;
            if (activeCell == null) return;
            // Only a key pressed on the last field of the last record sends focus to OK.
            if (activeCell.Record.Index < GrdCt.Records.Count - 1) return;
            if (activeCell.Field.Index < GrdCt.FieldLayouts[0].Fields.Count - 1) return;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                GridOkCancel.pnlButton.btnOk.Focus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Adds a blank row dated from the receipt date; status and ma_dvcs come from the column
        /// defaults, and any failure is logged rather than thrown.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dataRow = tblct.NewRow();
                dataRow["ngay_lot"] = txtNgay_ct.Value;
                tblct.Rows.Add(dataRow);
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        private void GrdCt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (GrdCt.Records.Count == 0)
                GrdCt_AddNewRecord(null, null);

            // Deferred so records exist; the first cell is activated only when no cell is active
            // yet.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (GrdCt.ActiveCell == null && GrdCt.Records.Count > 0)
                    GrdCt.ActiveCell = ((DataRecord)GrdCt.Records[0]).Cells[0];

            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Only the lot column needs its lookup narrowed when it becomes active.
        /// </summary>
        private void GrdCt_CellActivated(object sender, CellActivatedEventArgs e)
        {
            switch (e.Cell.Field.Name)
            {
                case "ma_lot":
                    UpdateFilterMa_lot(e.Cell);
                    break;
                default:
                    break;
            }
        }

        private void UpdateFilterMa_lot(Cell cellma_lot)
        {
            // Deferred so the cell's presenter and editor exist; if the cell has no presenter,
            // nothing is filtered.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                CellValuePresenter cellValuePresenter = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(cellma_lot);
                if (cellValuePresenter == null) return;

                var dataRow = cellma_lot.Record;
                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(cellValuePresenter.Editor as ControlHostEditor);

                // Limits the lot lookup to this row's item; quotes are doubled so "A'B" becomes
                // ma_vt LIKE 'A''B'.
                if (txt != null) txt.Filter = " ma_vt LIKE '" + dataRow.Cells["ma_vt"].Value.ToString().Trim().Replace("'", "''") + "'";

            }));
        }
        #endregion
    }
}
