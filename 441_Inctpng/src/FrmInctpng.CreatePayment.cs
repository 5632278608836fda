/*
 * Lets a record on this form create a linked PC1 or BN1 voucher and open it, and keeps the
 * tax-invoice checkbox flags and tax totals in step with the tax grid. btnLapPc_Click runs a chain
 * of guards and collects the voucher details through FrmTaoPc. CreatePC1 then sends them to a
 * stored procedure, and the new voucher's keys are written into the header row. btnViewPC1_Click
 * opens the linked voucher, or clears the link in ph77, cttt30 and the header when the voucher row
 * is gone. Every method works on the first row of StartUpTrans.DsTrans.Tables[0], whose
 * stt_rec_pc, so_ct_pc, ma_ct_pc and ma_qs_pc fields hold the link.
 */
using DalnoLio;
using LorlaNor;
using SmVcLib4;
using System.Windows;
using System;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using SmDefine;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;

namespace Inctpng
{
    /// <summary>
    /// Interaction logic for FrmInctpng.xaml
    /// </summary>
    public partial class FrmInctpng : SmVcLib4.FormTrans
    {
        #region btnLapPc_Click
        /// <summary>
        /// Each guard returns silently when it fails: the credit account must pass StartUp.IsTkKt,
        /// the user needs Save rights on the PC1 menu, the header status must be "2", and
        /// IsCanCreatepc must find no existing link. The dialog's result is copied into a one-row
        /// table for CreatePC1, and after that the header is linked and the voucher is opened.
        /// </summary>
        private void btnLapPc_Click(object sender, RoutedEventArgs e)
        {
            if (!StartUp.IsTkKt(GrdRcpt.txtMa_nx.Text.Trim()))
                return;
            string Stt_recPC = "";
            // The single row of this table is bound to the dialog through DataContext and later
            // carries every value CreatePC1 reads; CreatePC1 looks these columns up by name.
            DataTable dt = new DataTable();
            dt.Columns.Add("ma_gd", typeof(string));
            dt.Columns.Add("ma_kh", typeof(string));
            dt.Columns.Add("nguoinhan", typeof(string));
            dt.Columns.Add("lydochi", typeof(string));
            dt.Columns.Add("ma_ct", typeof(string));
            dt.Columns.Add("stt_rec", typeof(string));
            dt.Columns.Add("stt_recPC", typeof(string));
            dt.Columns.Add("ty_gia", typeof(decimal));
            dt.Columns.Add("ty_giaf", typeof(decimal));
            dt.Columns.Add("ma_qs", typeof(string));
            dt.Columns.Add("so_ct", typeof(string));
            dt.Columns.Add("tk_no", typeof(string));
            dt.Columns.Add("tk_co", typeof(string));
            dt.Columns.Add("t_tien_tt", typeof(decimal));
            dt.Columns.Add("ma_nt", typeof(string));
            // Permission is checked against the menu that owns the PC1 voucher type, so a user who
            // can save this form but not PC1 vouchers stops here.
            string _menu_id = Sql.ExcuteScalar(new SqlCommand("Select top 1 menu_id From command Where ma_ct like 'PC1'")).ToString().Trim();
            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Save, _menu_id))
                return;
            // Only a header whose status is exactly the string "2" can create a voucher; any other
            // status, including empty, returns without a message.
            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                return;
            if (!IsCanCreatepc())
                return;
            // kind becomes positive when the total exceeds the system value M_MUC_TIEN_PT1 or when
            // the credit account matches a row in dmtknh. For example, with a threshold of
            // 20,000,000 a total of 25,000,000 gives kind 1, while a total of 5,000,000 with an
            // account not in dmtknh gives a count of 0.
            int kind = 0;
            decimal hmthamkhao = Convert.ToDecimal(StartupBase.SysObj.GetSysVar("M_MUC_TIEN_PT1"));
            if (txtT_tt_Nt0.nValue > hmthamkhao)
                kind = 1;
            else
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "SELECT COUNT(1) FROM dmtknh WHERE tk LIKE @tk";
                cmd.Parameters.Add(new SqlParameter("@tk", SqlDbType.VarChar)).Value = GrdRcpt.txtMa_nx.Text.Trim();
                kind = (int)Sql.ExcuteScalar(cmd);
            }
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            FrmTaoPc frm = new FrmTaoPc();
            frm.DataContext = dt.DefaultView;
            // The dialog receives 2 for any positive kind and 1 otherwise, so the dmtknh count
            // only matters as zero versus non-zero.
            frm.kind = kind > 0 ? 2 : 1;
            frm.txtMa_qs_pc.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"].ToString();
            // The stored voucher number is trimmed and right-aligned to the text box's MaxLength
            // before it is shown.
            frm.txtso_ct_pc.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"].ToString().Trim().PadLeft(frm.txtso_ct_pc.MaxLength);
            frm.txtnguoi_nhan.Text = GrdRcpt.txtOng_ba.Text;
            frm.txtMa_kh.Text = GrdRcpt.txtMa_kh.Text;
            frm.Ma_nt_ht = gbRcpt.cbMa_nt.Text;
            frm.so_hd = gbRcpt.txtSo_ct.Text.Trim();
            frm.ngay_hd = gbRcpt.txtNgay_ct.dValue.ToShortDateString();
            frm.filterma_qs = gbRcpt.txtMa_qs.Filter;
            // get_tienTKKT supplies both the debit accounts and the amount prefilled in the
            // dialog; the credit account always comes from the form's txtMa_nx.
            TT_Tkkt tktt = get_tienTKKT();
            frm.txt_tk_no.Text = tktt.dstk_no;
            frm.txt_tk_co.Text = GrdRcpt.txtMa_nx.Text;
            frm.txt_tien_tt.Text = tktt.tien.ToString();

            frm.ShowDialog();
            // Cancelling blanks all four link fields on the header, including any values
            // IsCanCreatepc filled in earlier.
            if (!frm.isOk)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
            }
            else
            {
                // The check is repeated after the modal dialog closes, so a link recorded in ph77
                // in the meantime stops creation.
                if (!IsCanCreatepc())
                    return;
                // Copying detaches the working table from the view still bound to the dialog, so
                // the writes below do not go through the dialog's bindings.
                dt = dt.Copy();
                // txtKind decides the voucher type: "1" takes a PC1 number from
                // DataProvider.NewTrans and anything else a BN1 number. The same test picks ma_ct
                // below and on the header.
                if (frm.txtKind.Text.Equals("1"))
                    Stt_recPC = DataProvider.NewTrans("PC1", Sys.Option.M_WS_ID);
                else
                    Stt_recPC = DataProvider.NewTrans("BN1", Sys.Option.M_WS_ID);
                dt.Rows[0]["ma_gd"] = frm.txtMa_gd.Text;
                dt.Rows[0]["ma_kh"] = frm.txtMa_kh.Text;
                dt.Rows[0]["nguoinhan"] = frm.txtnguoi_nhan.Text;
                dt.Rows[0]["lydochi"] = frm.txtlydo_chi.Text;
                dt.Rows[0]["ma_ct"] = frm.txtKind.Text.Equals("1") ? "PC1" : "BN1";
                dt.Rows[0]["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                dt.Rows[0]["stt_recPC"] = Stt_recPC;
                // Both rates are forced to 1 when the dialog's currency equals the base currency
                // M_MA_NT0; otherwise they come from the form's rate editor.
                dt.Rows[0]["ty_gia"] = frm.tbl_ma_nt.Text.Equals(Sys.Option.M_MA_NT0) ? 1 : gbRcpt.txtTy_gia.Rate;
                dt.Rows[0]["ty_giaf"] = frm.tbl_ma_nt.Text.Equals(Sys.Option.M_MA_NT0) ? 1 : gbRcpt.txtTy_gia.RateF;
                dt.Rows[0]["ma_qs"] = frm.txtMa_qs_pc.Text;
                // The number sent to the procedure is padded on the right to MaxLength. The header
                // copy below is instead trimmed and right-aligned to the database length of so_ct.
                dt.Rows[0]["so_ct"] = frm.txtso_ct_pc.Text.PadRight(frm.txtso_ct_pc.MaxLength, ' ');
                dt.Rows[0]["tk_no"] = frm.txt_tk_no.Text;
                dt.Rows[0]["tk_co"] = frm.txt_tk_co.Text;
                // decimal.Parse throws if the dialog's amount is empty or not numeric; this line
                // is not inside CreatePC1's try block.
                dt.Rows[0]["t_tien_tt"] = decimal.Parse(frm.txt_tien_tt.Text);
                dt.Rows[0]["ma_nt"] = frm.tbl_ma_nt.Text;

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = frm.txtMa_qs_pc.Text;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = frm.txtso_ct_pc.Text.Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = frm.txtKind.Text.Equals("1") ? "PC1" : "BN1";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = Stt_recPC;

                // The key used later to find the header row is read from the first row of
                // Tables[1], not from Tables[0].
                string Stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();

                // CreatePC1 catches its own exceptions, so the code below runs whether or not the
                // procedure succeeded.
                CreatePC1(dt);
                if (!string.IsNullOrEmpty(Stt_recPC))
                {
                    DataRow[] arr = StartUpTrans.DsTrans.Tables[0].Select("stt_rec = '" + Stt_rec + "'");
                    // The fields are updated and the voucher opened only on exactly one match;
                    // zero or several rows leave the header as set above.
                    if (arr.Length == 1)
                    {
                        arr[0]["stt_rec_pc"] = Stt_recPC;
                        arr[0]["so_ct_pc"] = dt.Rows[0]["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"));
                        arr[0]["ma_ct_pc"] = dt.Rows[0]["ma_ct"];
                        // Opens the new voucher by the same path as the view button, which also
                        // clears the link if no row for it is found in ph46 or ph56.
                        btnViewPC1_Click(null, null);
                    }
                }
            }
        }
        #endregion btnLapPc_Click

        /// <summary>
        /// Returns true only when neither the in-memory header nor ph77 holds a voucher link for
        /// this stt_rec; a missing ph77 row also returns false. When ph77 already holds a link, it
        /// shows a message and looks the voucher up in ph46 for PC1 or in ph56 otherwise. It then
        /// copies that voucher's series, number, type and key into the header, so the form shows
        /// the existing link.
        /// </summary>
        private bool IsCanCreatepc()
        {
            string _stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            string _stt_rec_pc = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
            if (_stt_rec_pc != "")
                return false;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT stt_rec_pc, ma_ct_pc FROM ph77 WHERE stt_rec = @stt_rec";
            cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = _stt_rec.Trim();
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return false;
            _stt_rec_pc = ds.Tables[0].Rows[0]["stt_rec_pc"].ToString().Trim();
            if (_stt_rec_pc == "")
                return true;
            ExMessageBox.Show(2207, "Hóa đơn này đã có phiếu chi!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            string _ma_ct_pc = ds.Tables[0].Rows[0]["ma_ct_pc"].ToString().Trim();
            // The command object is reused, so @stt_rec from the first query stays attached next
            // to @stt_rec_pc; the query text only refers to @stt_rec_pc.
            cmd.CommandText = string.Format("SELECT stt_rec,ma_ct,ma_gd,ma_qs,so_ct FROM {0} WHERE stt_rec LIKE @stt_rec_pc",
                _ma_ct_pc.Equals("PC1") ? "ph46" : "ph56");
            cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = _stt_rec_pc;
            ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return false;
            DataRow dr = ds.Tables[0].Rows[0];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = dr["ma_qs"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = dr["so_ct"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = _ma_ct_pc;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = _stt_rec_pc;
            // The answer is still false after the header is refreshed, because a link already
            // exists.
            return false;
        }
        private void CreatePC1(DataTable dt)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[INCTPNG-CREATEPC1] @ma_gd, @ma_ncc, @nguoinhan, @lydochi, @ma_ct, @Stt_rec, @Stt_recPC, @ty_gia, @ty_giaf, @ma_qs,  @so_ct, @tk_no, @tk_co, @t_tt_nt, @ma_nt");
                cmd.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                cmd.Parameters.Add("@ma_ncc", SqlDbType.Char).Value = dt.Rows[0]["ma_kh"];
                cmd.Parameters.Add("@nguoinhan", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinhan"];
                cmd.Parameters.Add("@lydochi", SqlDbType.NVarChar).Value = dt.Rows[0]["lydochi"];
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];
                cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = dt.Rows[0]["stt_rec"];
                cmd.Parameters.Add("@Stt_recPC", SqlDbType.Char).Value = dt.Rows[0]["stt_recPC"];
                cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                cmd.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                cmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dt.Rows[0]["ma_qs"];
                cmd.Parameters.Add("@so_ct", SqlDbType.Char).Value = dt.Rows[0]["so_ct"];
                cmd.Parameters.Add("@tk_no", SqlDbType.Char).Value = dt.Rows[0]["tk_no"];
                cmd.Parameters.Add("@tk_co", SqlDbType.Char).Value = dt.Rows[0]["tk_co"];
                cmd.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = dt.Rows[0]["t_tien_tt"];
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char).Value = dt.Rows[0]["ma_nt"];
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }

        }
        /// <summary>
        /// Opens the linked voucher on a single click, and only when BrowseHelper.DrillDownType is
        /// "1". In WPF the first press of a double click arrives with ClickCount 1, so a double
        /// click still opens it once.
        /// </summary>
        private void lblstt_rec_pc_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
                return;
            if (BrowseHelper.DrillDownType != "1")
                return;
            btnViewPC1_Click(null, null);
        }
        /// <summary>
        /// Does nothing when there is no link. Otherwise it checks that the linked voucher still
        /// exists in ph46 for PC1, or in ph56 for any other type, and opens it in its editor. If
        /// the row is gone, it clears the link in ph77 and on the header, and resets the cttt30 row
        /// for this record to tat_toan 0 with an empty stt_rec_tt.
        /// </summary>
        private void btnViewPC1_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim()))
                return;
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"].ToString().Trim().Equals("PC1"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select count(1) from ph46 WHERE stt_Rec = @stt_rec_pc";
                cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString();
                if ((int)Sql.ExcuteScalar(cmd) == 0)
                {
                    cmd = new SqlCommand();
                    // Despite its name, @stt_rec_pc here is bound to the record's own stt_rec,
                    // which is the key of ph77; both updates run in one command.
                    cmd.CommandText = "UPDATE ph77 Set stt_rec_pc = '', so_ct_pc = '', ma_ct_pc = '' WHERE stt_rec = @stt_rec_pc; ";
                    cmd.CommandText += "UPDATE cttt30 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                    cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    Sql.ExcuteNonQuery(cmd);
                    // Clearing the header to match the database makes the next call return at the
                    // first check.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                }
                else
                    SysFunc.EditVoucherFromBrowse("PC1",
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString(),
                    StartupBase.SysObj.M_ProcessName);
            }
            else
            {
                // Same steps as the PC1 branch, except that the lookup uses ph56 and the editor
                // opens as BN1.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select count(1) from ph56 WHERE stt_Rec = @stt_rec_pc";
                cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString();
                if ((int)Sql.ExcuteScalar(cmd) == 0)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "UPDATE ph77 Set stt_rec_pc = '', so_ct_pc = '', ma_ct_pc = '' WHERE stt_rec = @stt_rec_pc; ";
                    cmd.CommandText += "UPDATE cttt30 Set tat_toan = 0, stt_rec_tt = '' WHERE stt_rec = @stt_rec";
                    cmd.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    cmd.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    Sql.ExcuteNonQuery(cmd);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = "";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = "";
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = "";
                }
                else
                    SysFunc.EditVoucherFromBrowse("BN1",
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString(),
                    StartupBase.SysObj.M_ProcessName);
            }
        }
        private void txttk_i_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Deferred at Background priority so the check runs after pending input and binding
            // work. This handler and txtMa_kh_i_TextChanged recompute istrungTT from the same
            // three values, so a change to either field refreshes it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
            }));
        }

        private void txtMa_kh_i_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
            }));
        }

        /// <summary>
        /// Loaded on first access from INCTPNG-cttt30pn, keyed by the header's stt_rec_vc33. This
        /// getter never clears tbltt, so later reads return the cached table even if stt_rec_vc33
        /// changes.
        /// </summary>
        internal DataTable TableTT
        {
            get
            {
                if (tbltt != null)
                    return tbltt;
                else
                {
                    SqlCommand cmd = new SqlCommand("EXEC [INCTPNG-cttt30pn] @stt_rec_vc33");
                    cmd.Parameters.Add(new SqlParameter("@stt_rec_vc33", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_vc33"].ToString().Trim();
                    tbltt = Sql.ExcuteReader(cmd).Tables[0];
                    return tbltt;
                }
            }
        }
        #region propertys checkbox flag

        /// <summary>
        /// In edit mode, copies all three checkbox states into their flags. Focus then goes to the
        /// tax account field when the clicked box is checked, multi-invoice mode is off and
        /// ChkSuaHtThue is on; otherwise it goes to the customer field.
        /// </summary>
        private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true && !IsCheckedNhieu_hdThue.Value && IsCheckedSua_tkthue.Value)
            {
                txtTk_thue_cohd.IsFocus = true;
                return;
            }
            GrdRcpt.txtMa_kh.IsFocus = true;

        }

        /// <summary>
        /// Only copies the three checkboxes into their flags; outside edit mode nothing changes.
        /// </summary>
        private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
        }

        private void ChkSuanhieu_hdthue_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
        }

        /// <summary>
        /// Unlike the Click handlers, this pushes IsCheckedSua_tkthue back onto ChkSuaHtThue
        /// instead of reading the box. Update_HdThueTT then recalculates for multi-invoice mode.
        /// </summary>
        private void ChkSuanhieu_hdthue_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            IsCheckedNhieu_hdThue.Value = true;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            ChkSuaHtThue.IsChecked = IsCheckedSua_tkthue.Value;
            Update_HdThueTT();
        }

        /// <summary>
        /// Switching multi-invoice mode off reduces Tables[2] to one row. When rows exist, it first
        /// asks for confirmation, then keeps the first row's values, removes the rows and adds one
        /// copy back.
        /// </summary>
        private void ChkSuanhieu_hdthue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            if (GrdCtgt.Records.Count != 0)
            {
                // Answering No re-checks the box, which raises Checked and so runs
                // ChkSuanhieu_hdthue_Checked; the other two boxes are then restored from their
                // flags.
                if (ExMessageBox.Show(1515, "Chỉ lấy thông tin dòng đầu tiên liên quan đến hđ thuế, còn giá trị được tính lại. Có chắc chắn thay đổi?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    ChkSuanhieu_hdthue.IsChecked = true;
                    IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
                    ChkSuaHtThue.IsChecked = IsCheckedSua_tkthue.Value;
                    ChkSuaTienThue.IsChecked = IsCheckedSua_Thue.Value;
                    return;
                }
            }
            // If ChkSuaTienThue was checked, this raises its Unchecked event.
            // ChkSuaTienThue_Unchecked then runs with multi-invoice already off and recalculates
            // tax before the rows are reduced.
            ChkSuaTienThue.IsChecked = false;
            IsCheckedSua_Thue.Value = false;
            IsCheckedNhieu_hdThue.Value = ChkSuanhieu_hdthue.IsChecked.Value;
            if (GrdCtgt.Records.Count == 0)
                return;
            // The values come from DefaultView[0], so "first" follows the view's current sort and
            // filter, not the table's storage order.
            object[] dirstrow = StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row.ItemArray;
            while (StartUpTrans.DsTrans.Tables[2].DefaultView.Count != 0)
            {
                // Each pass removes the first row of the view until the view is empty, keeping
                // CtgtRecordCount in step as rows go.
                StartUpTrans.DsTrans.Tables[2].Rows.Remove(StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row);
                CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;
            }
            DataRow dr = StartUpTrans.DsTrans.Tables[2].NewRow();
            dr.ItemArray = dirstrow;
            StartUpTrans.DsTrans.Tables[2].Rows.Add(dr);
            // AcceptChanges marks the re-added row as Unchanged rather than Added.
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
            CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;
            Update_HdThueTT();
            // Called with null arguments to rerun the tax-code lost-focus logic on the single
            // remaining row.
            txtMa_thuehd_PreviewLostFocus(null, null);
        }

        /// <summary>
        /// Recomputes tax from the goods and cost totals when manual tax editing is switched off,
        /// and only in edit mode with multi-invoice off. With grid rows it writes into the first
        /// row, and only if that row's so_ct0 is non-empty. With no rows it writes the header
        /// totals using thue_suathd.
        /// </summary>
        private void ChkSuaTienThue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value || ChkSuanhieu_hdthue.IsChecked.Value)
                return;
            if (GrdCtgt.Records.Count > 0)
            {

                DataRecord item = GrdCtgt.Records[0] as DataRecord;
                if (!string.IsNullOrEmpty(item.Cells["so_ct0"].ToString().Trim()))
                {
                    // A DBNull goods total counts as 0; t_cp and t_cp_nt are parsed from their
                    // text without that check.
                    decimal t_tien_nt0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
                    decimal t_tien0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());
                    // Costs are added to the goods totals before tax. For example, t_tien0
                    // 1,000,000 and t_cp 50,000 at thue_suat 10 give a base of 1,050,000, t_thue
                    // 105,000 and t_tt 1,155,000, each rounded to M_ROUND (M_ROUND_NT on the
                    // foreign-currency side).
                    t_tien_nt0 = SysFunc.Round(t_tien_nt0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                    t_tien0 = SysFunc.Round(t_tien0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);
                    decimal thue_suat = ParseDecimal(item.Cells["thue_suat"].Value, 0);
                    decimal t_thue_nt = SysFunc.Round(thue_suat * t_tien_nt0 / 100, StartUpTrans.M_ROUND_NT);
                    decimal t_thue = SysFunc.Round(thue_suat * t_tien0 / 100, StartUpTrans.M_ROUND);
                    item.Cells["t_thue_nt"].Value = t_thue_nt;
                    item.Cells["t_thue"].Value = t_thue;
                    item.Cells["t_tt_nt"].Value = t_thue_nt + t_tien_nt0;
                    item.Cells["t_tt"].Value = t_thue + t_tien0;
                    // Sum_ALL runs only after a grid row changes; the header branch below writes
                    // its totals directly.
                    Sum_ALL();
                }

            }
            else
            {

                decimal t_tien_nt0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
                decimal t_tien0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());
                t_tien_nt0 = SysFunc.Round(t_tien_nt0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                t_tien0 = SysFunc.Round(t_tien0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);
                // With no grid rows the rate comes from the header's thue_suathd, read through
                // ParseDecimal with a default of 0.
                decimal thue_suat = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suathd"], 0);
                decimal t_thue_nt = SysFunc.Round(thue_suat * t_tien_nt0 / 100, StartUpTrans.M_ROUND_NT);
                decimal t_thue = SysFunc.Round(thue_suat * t_tien0 / 100, StartUpTrans.M_ROUND);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = t_thue;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = t_thue_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien0 + t_thue;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"] = t_tien_nt0 + t_thue_nt;
            }
        }
        #endregion propertys checkbox flag
    }
}
