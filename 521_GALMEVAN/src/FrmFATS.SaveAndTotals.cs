/*
 * Validates and saves one fixed-asset record held in StartUpTrans.DsTrans, where table 0 holds the
 * single header row, table 1 the detail rows shown in GrdCt and table 2 the component rows shown
 * in GrdCtgt. V_Nhan checks the required fields in a fixed order and reports only the first gap it
 * finds. It then fills IDs and derived columns, totals table 1 into the header, copies the detail
 * and component rows into new tables stamped with the asset code, writes everything to the
 * database and closes the form. Amounts go through Parsedecimal, and cached lookup tables supply
 * the name columns. Key handlers on GrdCt add rows (Ctrl+N, F4) and delete the active row (F8).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using SmDefine;
using SmVoucherLib;
using ExMessageBox = JalroTra.ExMessageBox;
using WinAPISenkey = JalroTra.ControlLib.WinAPISenkey;

namespace GALMEVAN

{
    /// <summary>
    /// Interaction logic for FrmFATS.xaml
    /// </summary>
    public partial class FrmFATS : FormTrans
    {
        /// <summary>
        /// Runs the save. Every early return or failed check leaves the form open and in edit mode.
        /// Only a run in which every write succeeds clears the edit mode and closes the form.
        /// </summary>
        private void V_Nhan()
        {
            try
            {
                // Accepts all pending changes in the three tables before any check runs, so the
                // row states no longer record what the user edited. This also means the
                // Rows.Remove calls further down drop rows outright.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                // Outside edit mode nothing is validated or saved; only the AcceptChanges calls
                // above have run.
                if (KbtsEditMode.Value == false) return;
                bool bloi = false;
                // Commits any cell still being edited in either grid, so the typed value is in the
                // DataTable before the checks read it.
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                // If focus is in an autocomplete box, its parent control gets to validate the
                // pending value first; a failed CheckLostFocus aborts the save without a message.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    var combo = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (combo.ParentControl != null && combo.ParentControl.CheckLostFocus() == false)
                    {
                        return;
                    }
                }
                // All header checks read DefaultView[0] of table 0, so that view must contain the
                // record's row.
                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString().Trim()))
                {
                    ExMessageBox.Show(1180, StartupBase.SysObj,
                        "Chưa vào mã tài sản!",
                        "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_ts.Focus();
                    bloi = true;
                }
                else
                // check mã tài sản không chứa khoảng trắng
                if ((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString().Trim()).Contains(' '))
                {
                    ExMessageBox.Show(1185, StartupBase.SysObj, "Mã không được chứa các ký tự !", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_ts.Focus();
                    bloi = true;
                    return;
                }
                // For any action other than Edit, the remembered old code is blanked before it is
                // passed to the containment check and compared below.
                if(currActionTask!= ActionTask.Edit ) StartUp.ma_ts_old = "";
                if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey,
                                                txtma_ts.Text.Trim(), StartUp.ma_ts_old.Trim()))
                {

                    ExMessageBox.Show(1190, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                       MessageBoxImage.Asterisk);
                    txtma_ts.Focus();
                    bloi = true;
                    return;
                }
                

                // The database lookup runs only when the code differs from the old one. For a new
                // record with a non-empty code that is always the case. An unchanged code on Edit
                // skips the query, so the record is not rejected because of its own row.
                string vMaTS_cu = StartUp.ma_ts_old.Trim();
                string vMaTS_moi = txtma_ts.Text.Trim();
                if(vMaTS_cu != vMaTS_moi )
                {
                    SqlCommand cmd_mts = new SqlCommand("SELECT COUNT(*) FROM dmts where so_the_ts = @so_the_ts");
                    cmd_mts.Parameters.AddWithValue("@so_the_ts", txtma_ts.Text.Trim());
                    DataSet ds1 = Sql.ExcuteReader(cmd_mts);
                    DataTable tbl1 = ds1.Tables[0];
                    // The count comes back as the first cell of the first row; any non-zero count
                    // means another dmts row already uses the code.
                    if(tbl1.Rows[0][0].ToString() != "0")
                    {
                        ExMessageBox.Show(11900, StartupBase.SysObj, "Mã tài sản đã có!","Xac nhan nhap lieu", MessageBoxButton.OK,
                                       MessageBoxImage.Asterisk);
                        txtma_ts.Focus();
                        bloi = true;
                        return;
                    }  
                }

                // Each of the following checks is guarded by !bloi, so only the first missing
                // field gets a message and focus.
                if (!bloi &&string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_ts"].ToString().Trim()))
                {
                    ExMessageBox.Show(1195, StartupBase.SysObj,
                        "Chưa vào tên tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_ts.Focus();
                    bloi = true;
                }

                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_ts"].ToString().Trim()))
                {
                    ExMessageBox.Show(1200, StartupBase.SysObj,
                        "Chưa vào loại tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtloai_ts.IsFocus = true;
                    bloi = true;
                }

                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tg_ts"].ToString().Trim()))
                {
                    ExMessageBox.Show(1205, StartupBase.SysObj,
                        "Chưa vào lý do tăng tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_tg_ts.IsFocus = true;
                    bloi = true;
                }
                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_mua"].ToString().Trim()))
                {
                    ExMessageBox.Show(1210, StartupBase.SysObj,
                        "Chưa vào ngày tăng tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_mua.Focus();
                    bloi = true;
                }
                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_kh0"].ToString().Trim()))
                {
                    ExMessageBox.Show(1215, StartupBase.SysObj,
                        "Chưa vào ngày tính khấu hao!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_kh0.Focus();
                    bloi = true;
                }
                else if (txtngay_mua.dValue.Month + txtngay_mua.dValue.Year * 13 > txtngay_kh0.dValue.Month + txtngay_kh0.dValue.Year * 13)
                {
                    ExMessageBox.Show(1220, StartupBase.SysObj,
                        "Tháng tính khấu hao không được nhỏ hơn tháng tăng tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_kh0.Focus();
                    bloi = true;
                }
                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_bpts"].ToString().Trim()))
                {
                    ExMessageBox.Show(1225, StartupBase.SysObj,
                        "Chưa vào bộ phận sử dụng tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_bpts.IsFocus = true;
                    bloi = true;
                }
                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_kh"].ToString().Trim()))
                {
                    ExMessageBox.Show(1235, StartupBase.SysObj,
                        "Chưa vào tài khoản khấu hao!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_kh.IsFocus = true;
                    bloi = true;
                }
                if (!bloi && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_cp"].ToString().Trim()))
                {
                    ExMessageBox.Show(1240, StartupBase.SysObj,
                        "Chưa vào tài khoản chi phí!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_cp.IsFocus = true;
                    bloi = true;
                }
                if (!bloi)
                {
                    // At least one detail row in table 1 is required. The message is followed by
                    // switching to the first tab and putting the cursor in the first cell of
                    // GrdCt.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        bloi = true;
                        ExMessageBox.Show(1250, StartupBase.SysObj,
                        "Chưa vào nguồn vốn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.Focus();
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells[0];
                    }
                }
                if (!bloi )
                {
                    // Every detail row needs ngay_ct. The view index i is also used as the GrdCt
                    // record index, so the first row with no date gets the active cell.
                    for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ngay_ct"].ToString()))
                        {
                            ExMessageBox.Show(1255, StartupBase.SysObj,
                            "Chưa vào ngày chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ngay_ct"];
                            GrdCt.Focus();
                            bloi = true;
                            break;
                        }
                    }
                }
                if (!bloi)
                {
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        ExMessageBox.Show(1260, StartupBase.SysObj,
                        "Chưa nhập nguyên giá!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        bloi = true;
                        WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                        WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
                    }
                    // Removes component rows whose ten_ptkt is blank. The i-- keeps the index on
                    // the row that slides into the removed slot. Example: for rows [A, blank, B],
                    // removing at i=1 makes i 0, then the loop raises it to 1, where it now checks
                    // B.
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count >0)
                    {
                        for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                        {
                            DataRowView grv = StartUpTrans.DsTrans.Tables[2].DefaultView[i];
                            if (string.IsNullOrEmpty(grv.Row["ten_ptkt"].ToString().Trim()))
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(grv.Row);
                                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                i--;
                            }
                        }
                    }
                }

                if (!bloi)
                {
                    // --------- tạo id nếu không có id
                    int vID = GetCtdmtsNextID( StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString() );
                    // IDs are handed out in sequence from the value GetCtdmtsNextID returns for
                    // the asset code. For a new record every detail row is renumbered; on Edit
                    // only rows with no id get one. Example: if the next ID is 5, three new rows
                    // get 5, 6 and 7.
                    foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (StartUp.currActionTask != ActionTask.Edit || row["id"] == DBNull.Value)
                            row["id"] = vID++;
                    }

                    // The header's ngay_kh0 is overwritten only when the date box holds a
                    // non-default date, and it is stored without its time part.
                    if (txtngay_kh0.dValue != new DateTime())
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_kh0"] = txtngay_kh0.dValue.Date;
                    // tinh_kh becomes 1 only when the depreciation kind has its driving quantity
                    // set. That means kind "1" with more than 0 periods, or kind "2" with a total
                    // quantity above 0. Example: kind "1" with 0 periods stores 0.
                    if ((txtkieu_kh.Value.ToString().Equals("1") && txtso_ky_kh.nValue > 0)
                        || (txtkieu_kh.Value.ToString().Equals("2") && txttong_sl.nValue > 0))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_kh"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_kh"] = 0;

                    // Kind "1" drops tong_sl. UpdateThongtints drops so_ky_kh for every other
                    // kind, so only the field that belongs to the chosen kind is kept.
                    if (txtkieu_kh.Value.ToString().Trim() == "1")
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tong_sl"] = 0;

                    // Name columns and totals are filled into the header row before it is
                    // inserted, and before the detail rows are normalised and copied.
                    UpdateTen(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);

                    // update bảng dmtài sản
                    UpdateThongtints(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                    // update bảng cttáisản
                    Updatectts(StartUpTrans.DsTrans.Tables[1]);
                    // This row is built here and inserted into sqlTableCTBPName together with the
                    // header, passing "id" as the extra argument.
                    DataRow row_ctbpts = NewRowCtbpts();

                    // Update bảng ct tay đổi
                    DataTable tb_cttg = StartUpTrans.DsTrans.Tables[1].Clone();
                    DataTable tb_ctctgt = StartUpTrans.DsTrans.Tables[2].Clone();

                    // Each detail row is copied whole and then stamped from the header: the asset
                    // code and ngay_mua as ngay_tg. It also gets the year and period NgayTC
                    // derives from the purchase date, tang_giam = 1 and the header's ma_tg_ts.
                    foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        DataRow r = tb_cttg.NewRow();
                        r.ItemArray = row.Row.ItemArray;
                        r["so_the_ts"] =  StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"];
                        r["ngay_tg"] =  StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_mua"];
                        r["nam"] = NgayTC.GetYearOfDate(txtngay_mua.dValue);
                        r["ky"] = NgayTC.GetPeriodOfDate(txtngay_mua.dValue);
                        r["tang_giam"] = 1;
                        r["ma_tg_ts"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_tg_ts"];
                        tb_cttg.Rows.Add(r);
                    }
                    // Component rows only need the asset code added to their copy.
                    foreach (DataRowView row in StartUpTrans.DsTrans.Tables[2].DefaultView)
                    {
                        DataRow r = tb_ctctgt.NewRow();
                        r.ItemArray = row.Row.ItemArray;
                        r["so_the_ts"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"];
                        tb_ctctgt.Rows.Add(r);
                    }




                    #region Cập nhật

                    // On Edit the old voucher is deleted by its key first, so saving an edit means
                    // a delete followed by fresh inserts of the header and all detail tables.
                    if (currActionTask == ActionTask.Edit)
                        StartUp.DeleteVoucher(StartUp.currSqlTableKey);

                    // Update search
                    if ((StartUpTrans.DsTrans.Tables[0].Columns.Contains("search")))
                    {
                        // The search text is computed on a detached copy of the header view. It is
                        // then written back into the header row so that the insert below includes
                        // it.
                        var tb_search = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();
                        SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref tb_search);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["search"] = tb_search.Rows[0]["search"].ToString().Trim();
                    }
                    // The header and the NewRowCtbpts row are inserted first. The two uploads
                    // follow, and either one failing shows a message and returns with the form
                    // still open.
                    ListFunc.inserRowInDataBase(StartUp.sqlTableName, StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row, StartupBase.SysObj);
                    ListFunc.inserRowInDataBase(StartUp.sqlTableCTBPName, row_ctbpts, StartupBase.SysObj,"id");
                    if (!DataProvider.UpLoadDataTable(StartupBase.SysObj, StartUp.sqlTableCTName, tb_cttg))
                    {
                        ExMessageBox.Show(1265, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (!DataProvider.UpLoadDataTable(StartupBase.SysObj, StartUp.sqlTableCTCTName, tb_ctctgt))
                    {
                        ExMessageBox.Show(1270, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    
                    #endregion Cập nhật

                    //  Thoát form
                    KbtsEditMode.Value = false;
                    // Edit mode and the action are reset only after every write above has
                    // succeeded; the form then closes.
                    currActionTask = ActionTask.None;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception during checking or saving is logged, and the form stays open in
                // its current state.
                ErrorLog.CatchMessage(ex);
                return;
            }
        }

        /// <summary>
        /// Normalises each detail row in place before it is copied for the upload. Amount columns
        /// go through Parsedecimal, so blank, DBNull or unparsable values become decimal 0, and
        /// so_ct is passed through StartUp.PadLeftSo_ct.
        /// </summary>
        private void Updatectts(DataTable tbl)
        {
            foreach (DataRow row in tbl.Rows)
            {
                decimal vngia = 0;
                decimal vda_kh = 0;
                decimal vkh_ky = 0;
                decimal vcl = 0;
                decimal vda_kh0 = 0;
                decimal vtang = 0;
                decimal vgiam = 0;
                row["ma_nv"] = row["ma_nv"] == null ? "" : row["ma_nv"].ToString();
                vngia = Parsedecimal(row["nguyen_gia"], 0);
                vda_kh = Parsedecimal(row["gt_da_kh"], 0);
                vkh_ky = Parsedecimal(row["gt_kh_ky"], 0);
                vcl = Parsedecimal(row["gt_cl"], 0);
                vda_kh0 = Parsedecimal(row["gt_da_kh0"], 0);
                vtang = Parsedecimal(row["gt_tang"], 0);
                vgiam = Parsedecimal(row["gt_giam"], 0);

                row["nguyen_gia"] = vngia;
                row["gt_da_kh"] = vda_kh;
                row["gt_kh_ky"] = vkh_ky;
                row["gt_da_kh0"] = vda_kh0;
                row["gt_tang"] = vtang;
                row["gt_giam"] = vgiam;
                row["so_ct"] = StartUp.PadLeftSo_ct( row["so_ct"] );
            }
        }

        /// <summary>
        /// Writes the detail totals into the header row. It sums every row in table 1's Rows
        /// collection, not just the rows visible in DefaultView. Example: rows with nguyen_gia 100
        /// and blank give 100. It also zeroes so_ky_kh when the depreciation kind is not "1".
        /// </summary>
        private void UpdateThongtints(DataRowView r)
        {
            if (r == null) return;
            // xóa
            if (txtkieu_kh.Value.ToString().Trim() != "1") r["so_ky_kh"] = 0;
            DataTable tbl = StartUpTrans.DsTrans.Tables[1];
            var enumerable = from DataRow x in tbl.Rows select x;
            var vngia = enumerable.Sum(x => Parsedecimal(x["nguyen_gia"], 0));
            var vda_kh = enumerable.Sum(x => Parsedecimal(x["gt_da_kh"], 0));
            var vkh_ky = enumerable.Sum(x => Parsedecimal(x["gt_kh_ky"], 0));
            var vcl = enumerable.Sum(x => Parsedecimal(x["gt_cl"], 0));
            var vda_kh0 = enumerable.Sum(x => Parsedecimal(x["gt_da_kh0"], 0));
            r["nguyen_gia"] = vngia;
            r["gt_da_kh"] = vda_kh;
            r["gt_kh_ky"] = vkh_ky;
            r["gt_da_kh0"] = vda_kh0;
            r["gt_cl"] = vcl;
        }

        /// <summary>
        /// Copies the group names and the depreciation-kind names into the header. It matches by
        /// trimmed key against the cached lookup tables. When no lookup row matches, the header's
        /// existing name columns are left as they are.
        /// </summary>
        private void UpdateTen(DataRowView r)
        {
            if (r == null) return;
            string ynh_ts = r["nh_ts"].ToString().Trim();
            string ykieu_kh = r["kieu_kh"].ToString().Trim();
            DataRow _rnhts, _rkieukh;
            _rnhts = Dmnhts.Rows.Cast<DataRow>().FirstOrDefault(r1 => r1["nh_ts"].ToString().Trim() == ynh_ts);
            _rkieukh = Dmkieukh.Rows.Cast<DataRow>().FirstOrDefault(r1 => r1["kieu_kh"].ToString().Trim() == ykieu_kh);
            if (_rnhts != null)
            {
                r["ten_nh_ts"] = _rnhts["ten_nh_ts"];
                r["ten_nh_ts2"] = _rnhts["ten_nh_ts2"];
            }
            if (_rkieukh != null)
            {
                r["ten_kieu_kh"] = _rkieukh["ten_kieu_kh"];
                r["ten_kieu_kh2"] = _rkieukh["ten_kieu_kh2"];
            }
        }

        /// <summary>
        /// Loads dmkieukh on first use and caches a detached copy in _dmkieukh. Later reads on this
        /// form instance reuse it and do not query the database again.
        /// </summary>
        DataTable Dmkieukh
        {
            get
            {
                if (_dmkieukh != null) return _dmkieukh;
                SqlCommand cmd1 = new SqlCommand("SELECT * FROM dmkieukh");
                DataSet ds1 = Sql.ExcuteReader(cmd1);
                _dmkieukh = ds1.Tables[0].Copy();
                return _dmkieukh;
            }
        }

        /// <summary>
        /// Same lazy load-once cache as Dmkieukh, for the dmnhomts table, kept in _dmnhts.
        /// </summary>
        DataTable Dmnhts
        {
            get
            {
                if (_dmnhts != null) return _dmnhts;
                SqlCommand cmd1 = new SqlCommand("SELECT * FROM dmnhomts");
                DataSet ds1 = Sql.ExcuteReader(cmd1);
                _dmnhts = ds1.Tables[0].Copy();
                return _dmnhts;
            }
        }
        /// <summary>
        /// A null obj makes it parse the default's own text, which gives the default back.
        /// Otherwise, when the text does not parse, TryParse leaves 0 in value, so the result is 0
        /// whatever default was passed. DBNull's text is empty, so database nulls come out as 0.
        /// </summary>
        public decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            decimal value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        /// <summary>
        /// Adding a component record is delegated to NewRowCtctts, and its result is returned to
        /// the grid event.
        /// </summary>
        private bool GrdCtgt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            
            return NewRowCtctts();
        }
        /// <summary>
        /// Ctrl+N (either Ctrl key) adds a detail row through NewRowCtDmts(true) and makes the
        /// grid's last record active. It does nothing outside edit mode.
        /// </summary>
        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (KbtsEditMode.Value == false)
            {
                return;
            }
            if (Keyboard.IsKeyDown(Key.N) &&
                    (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtDmts(true);
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }
        /// <summary>
        /// Key release handling for the detail grid, active only in edit mode: F4 adds a row, and
        /// F8 deletes the active one after confirmation.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (KbtsEditMode.Value == false)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.F4:
                    // F4 first opens edit mode and lets a focused autocomplete box validate. A
                    // failed CheckLostFocus leaves without adding a row. Otherwise the new last
                    // record gets its ngay_ct cell activated.
                    GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        var combo = Keyboard.FocusedElement as TextBoxAutoComplete;
                        var ctl = combo.ParentControl;
                        if (ctl.CheckLostFocus() == false)
                            return;
                    }
                    NewRowCtDmts(true);
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ngay_ct"];
                    break;
                case Key.F8:
                    // Xóa dòng hiện thời
                    if (ExMessageBox.Show(1275, StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    DataRecord rec = GrdCt.ActiveRecord as DataRecord;
                    if(rec != null)
                    {
                        int vRecIdextNext = 0;
                        int vcellIndexNext = 0;
                        Cell curCell = GrdCt.ActiveCell;
                        vRecIdextNext = rec.Index;
                        // When the only record is being deleted, GrdCt_AddNewRecord is called
                        // first so the grid still has a row after the removal.
                        if (rec.Index == 0)
                        {
                            // nếu có 1 cái, thêm 1 cái trước rồi xóa  
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                         // lùi lại 1. nếu nó là cái cuối danh sách
                        }else if( rec.Index == GrdCt.Records.Count - 1)
                        {
                            vRecIdextNext = rec.Index - 1;
                        }
                        vcellIndexNext = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Any cell edit in progress is discarded before the underlying row is
                        // removed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if(vcellIndexNext >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the
                            // view's order.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((rec.DataItem as DataRowView).Row);
                            // Accepting right after the removal makes the deletion final in table
                            // 1, matching the AcceptChanges calls at the start of the save.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // After a deletion the last record becomes active whenever the grid
                            // still has records.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        }
                    }
                    break;
            }
        }
    }
}
