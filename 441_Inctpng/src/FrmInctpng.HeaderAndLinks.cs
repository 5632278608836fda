/*
 * Supplies header-row access, grid and field event handlers, and payment-allocation links for the
 * FrmInctpng voucher form. Header values are read and written through PhData at row iRow. When a
 * read fails, GetPhValue falls back to a default for the column's type. Grid handlers fill account
 * columns from the item and warehouse lookups, and move rows with Ctrl+Up or Ctrl+Down while
 * editing. The allocation button runs the first Apttpb procedure and opens ApttpbView modally,
 * then reloads so_ct_pb into lblSo_ct_pb; a change to that label's text rebuilds clickable links,
 * which TablePB resolves to vouchers. get_tienTKKT builds paired debit and credit rows from the
 * three transaction tables and totals the credits posted against the ma_nx account.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Apttpb;
using DalnoLio;
using DalnoLio.ControlLib;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using SysLib;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        /// <summary>
        /// Header table, the first table of DsTrans. Every Ph accessor indexes it with iRow, so
        /// iRow must point at the current header row before any read or write.
        /// </summary>
        private System.Data.DataTable PhData
        {
            get { return StartUpTrans.DsTrans.Tables[0]; }
        }

        public SysObject SysObj
        {
            get { return StartupBase.SysObj; }
        }

        /// <summary>
        /// Current voucher key as text, which TablePB uses to find allocated payments. Assigning it
        /// goes through SetPhValue, so a failed write is dropped without notice.
        /// </summary>
        public string Stt_rec
        {
            get
            {
                return GetPhValue("stt_rec").ToString();
            }
            set
            {
                SetPhValue("stt_rec", value);
            }
        }

        #region Funs
        /// <summary>
        /// Returns the header cell at iRow. If the read throws, it returns a default chosen by the
        /// column's type: an empty string for string columns, today's date for DateTime columns,
        /// and null otherwise. If the column name is not in the table, Columns returns null, so the
        /// fallback throws NullReferenceException.
        /// </summary>
        public object GetPhValue(string columnName)
        {
            try
            {
                var value = PhData.Rows[iRow][columnName];
                return value;
            }
            catch (Exception ex)
            {
                Type type = PhData.Columns[columnName].DataType;
                if (type.Equals(typeof(string)))
                    return string.Empty;
                if (type.Equals(typeof(DateTime)))
                    return DateTime.Now.Date;
                return null;
            }
        }

        /// <summary>
        /// Writes the value into the header row at iRow. Any exception, such as an unknown column,
        /// a type mismatch or iRow out of range, is swallowed, so callers cannot tell that nothing
        /// was stored.
        /// </summary>
        public void SetPhValue(string columnName, object value)
        {
            try
            {
                PhData.Rows[iRow][columnName] = value;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when the ma_vt cell loses focus in edit mode, and copies values from the item
        /// lookup and then the warehouse lookup into the same detail row.
        /// </summary>
        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            if(IsInEditMode.Value == false) return;
            if (e.Cell.Field.Name != "ma_vt") return;
            var valuePresent = (CellValuePresenter)CellValuePresenter.FromCell(e.Cell);
            if (valuePresent == null || valuePresent.Editor == null) return;
            var autoCompleteTextBox = valuePresent.Editor as ControlHostEditor;
            var txtControl = ControlFunction.GetAutoCompleteControl(autoCompleteTextBox);
            if (txtControl == null) return;
            var r = e.Cell.Record.DataItem as DataRowView;
            // SearchInit re-runs the lookup for the text now in the cell, so RowResult matches the
            // current code before its columns are read.
            txtControl.SearchInit();
            if (txtControl.RowResult != null)
            {
                r["sua_tk_vt"] = txtControl.RowResult["sua_tk_vt"];
                // The lookup's tk_vt is copied only when sua_tk_vt is not "1" and the looked-up
                // tk_vt is non-empty; otherwise the row keeps its own tk_vt.
                if(r["sua_tk_vt"].ToString() != "1")
                    if(txtControl.RowResult["tk_vt"].ToString() != "")
                        e.Cell.Record.Cells["tk_vt"].Value = txtControl.RowResult["tk_vt"].ToString();
            }
            // The warehouse cell of the same row is looked up next. Because it is written
            // afterwards, a non-blank tk_dl from that lookup overrides the tk_vt just set from the
            // item.
            var valuePresent1 = CellValuePresenter.FromCell(e.Cell.Record.Cells["ma_kho_i"]);
            var autoCompleteTextBox1 = valuePresent1 == null ? null : ((ValuePresenter)valuePresent1).Editor as ControlHostEditor;
            var txtControl1 = ControlFunction.GetAutoCompleteControl(autoCompleteTextBox1);
            if (txtControl1 != null)
            {
                txtControl1.SearchInit();
                if (txtControl1.RowResult != null)
                {
                    if (txtControl1.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtControl1.RowResult["tk_dl"].ToString().Trim()))
                    {
                        e.Cell.Record.Cells["tk_vt"].Value = txtControl1.RowResult["tk_dl"].ToString();
                    }
                }
            }
            // For a row not yet added to its table (Detached), and with ChkSuanhieu_hdthue
            // unchecked, focus moves to txtMa_Tc on the first tab. Queuing this at ApplicationIdle
            // lets the grid finish its own cell change before focus is taken.
            if (ChkSuanhieu_hdthue.IsChecked == false && (e.Cell.Field).Name == "ma_vt" &&
                    (e.Cell.Record.DataItem as DataRowView).Row.RowState == DataRowState.Detached)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() =>
                    {
                        TabInfo.SelectedIndex = 0;
                        txtMa_Tc.IsFocus = true;
                    }));
            }         
        }
        #endregion

        /// <summary>
        /// Fills ten_kh_cp and ten_kh_cp2 from the ma_kh_i lookup, trimmed, and clears both when
        /// there is no lookup result. It writes to DefaultView[0], not to the row at iRow.
        /// </summary>
        private void txtMa_kh_i_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh_i.RowResult == null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = "";
                return;
            }
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = txtMa_kh_i.RowResult["ten_kh"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = txtMa_kh_i.RowResult["ten_kh2"].ToString().Trim();
        }

        /// <summary>
        /// Selecting all on focus lets a typed amount replace the old one instead of being inserted
        /// into it.
        /// </summary>
        private void txttong_cp_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp_nt.SelectAll();
        }

        private void txttong_cp_GotFocus(object sender, RoutedEventArgs e)
        {
            txttong_cp.SelectAll();
        }

        /// <summary>
        /// After rows are deleted from GrdCtgt, focus moves to the toolbar's btnSave once the
        /// dispatcher reaches Background priority, after the grid's own deletion handling.
        /// </summary>
        private void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                    var b = Toolbar.FindName("btnSave") as SmVcLib4.ToolBarButton;
                    b.Focus();  
                }));
        }

        /// <summary>
        /// Switching to the second tab (index 1) puts focus on txttk_i.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabInfo.SelectedIndex == 1)
                txttk_i.IsFocus = true;
        }

        /// <summary>
        /// While editing, Ctrl+Up and Ctrl+Down move the active detail record. Modifiers is
        /// compared for equality, so Ctrl combined with another modifier does nothing.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e) 
        {
            if (IsInEditMode.Value == false) return;
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
                default:
                    break;
            }
        }

        #region Phan bo
        /// <summary>
        /// Strips spaces from input, then pads it with spaces up to the length of chuandata. length
        /// starts at zero, so padding happens only when chuandata contains a space; in that case
        /// length is chuandata.Length minus the stripped input's length, and a negative value adds
        /// nothing. trc true pads on the left, false on the right. Example: input "12" with
        /// chuandata "  0005" gives length 6 - 2 = 4 and, with trc true, returns four spaces
        /// followed by "12".
        /// </summary>
        private string format_Data(string input, string chuandata, bool trc)
        {
            input = input.Replace(" ", "");
            int length = chuandata.Length - chuandata.Length;
            if (chuandata.Replace(" ", "").Length != chuandata.Length)
                length = chuandata.Length - input.Length;
            for (int x = 0; x < length; x++)
            {
                if (trc == true)
                {
                    input = " " + input;
                }
                else
                {
                    input = input += " ";
                }
            }
            return input;
        }

        /// <summary>
        /// Opens the allocation form for the saved voucher and the chosen GrdCtgt record, then
        /// refreshes lblSo_ct_pb from the stored so_ct_pb.
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            // Allocation requires a saved voucher, so edit mode stops here with message 855.
            if (IsEditMode)
            {
                ExMessageBox.Show(855, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Continues when the active record is a DataRecord or the grid holds exactly one
            // record. With one record and none active, that record is used.
            if (!(GrdCtgt.ActiveRecord is DataRecord) && GrdCtgt.Records.Count != 1)
            {
                ExMessageBox.Show(860, "Phải chọn hóa đơn trước khi phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var eventActiveRecord = (GrdCtgt.ActiveRecord == null) ? GrdCtgt.Records[0] : GrdCtgt.ActiveRecord;

            SqlCommand cmd;
            // Apttpb.StartUp.Procedure receives all six procedure names; only the first is
            // executed by this method.
            var sp = "Apttpb;ApttpbModify;ApttpbF3;ApttpbF8;ApttpbAuto;ApttpbDel".Split(';');
            Apttpb.StartUp.Procedure = sp;

            // Customer, account and unit are passed as "%", Stt_rec and Tk_tt as empty, and the
            // two dates as yyyyMMdd strings of a fixed range; only ma_nt comes from the header.
            object fromDate = new DateTime(1900, 1, 1);
            object toDate = new DateTime(2079, 06, 06);
            var p_ma_dvcs = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_dvcs"].ToString();
            var p_ma_nt = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"].ToString();
            var p_ma_ct = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_ct"].ToString();
            var p_stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString().Trim();
            var so_ct_pb = lblSo_ct_pb.Text;
                cmd = new SqlCommand(sp[0]);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = ((DateTime)fromDate).ToString("yyyyMMdd");
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = ((DateTime)toDate).ToString("yyyyMMdd");
                cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = "%";
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = "%";
                cmd.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = "%";
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = p_ma_nt.Trim();

            // Table 0 of the result feeds the list and the so_ct padding; table 1 feeds the
            // stt_rec0 padding.
            var ds = DalnoLio.Sql.ExcuteReader(cmd); 

            // format lai kiểu đọc data trên grid sang dạng format phải

            var so_ct_pbTable = ((List<string>)so_ct_pb.Split(',').ToList<string>());
            // Each comma-separated number from lblSo_ct_pb is left-padded to the shape of the
            // first returned so_ct. Example: "12, 34" against so_ct "  0005" becomes "    12" and
            // "    34", since format_Data also strips the space after the comma.
            int length = so_ct_pbTable.Count;
            if(ds.Tables[0].Rows.Count > 0) 
                {
                    for (int x = 0; x < length; x++)
                        so_ct_pbTable[x] = format_Data(so_ct_pbTable[x], ds.Tables[0].Rows[0]["so_ct"].ToString(), true);
                }

            // The form receives the voucher code without spaces, the padded numbers, the unit and
            // the voucher key.
            var frm = new ApttpbView
                      {
                          Ma_ct_hd = p_ma_ct.Replace(" ", ""),
                          Arr_so_ct_hd = so_ct_pbTable,
                          Ma_dvcs_hd = p_ma_dvcs,
                          Stt_rec_hd = p_stt_rec
                      };

            var stt_rec0 = "";
            // When no record was resolved, the marker "notRecordActive" is passed as Stt_rec0.
            if (eventActiveRecord == null)
            {
               stt_rec0 = frm.Stt_rec0 = "notRecordActive";
            }
            else 
            {
                // With more than one row in GrdCtgt, stt_rec0 is column 2 of the chosen row,
                // right-padded to the shape of the first stt_rec0 in table 1, or empty when table
                // 1 has no rows.
                if (((GrdCtgt.DataSource) as DataView).Count > 1) // Nếu sáh chỉ có 1 hd trả trước thì ko phân bổ, trả ra hđ trả trước chính bên cạnh
                {
                    // kiểm tra bảng 2 của apttpb xem có cái nào dính vào link với bảng 1 của apttpb đã dc trả ra kêt quả chưa
                    // nếu đúng rồi thì nó là trả bổ xung hoàn toàn cái so_ct_pb nhưng khi save sẽ xóa hoàn toàn  detele cái vừa thêm vào
                     
                    if (ds.Tables[1].Rows.Count == 0)  // nếu bảng 2 k trả ra mã nào, có nghĩa là lúc similate select ko có gì khớp, thế tức là trả cp bổ xung đã xóa so_ct_pb. hoặc là hd trả trước này mới chỉ chứa trong phiếu chi trực tiếp
                    {
                        stt_rec0 = ""; 
                    }
                    else
                    {
                        stt_rec0 = format_Data((((DataRowView)(eventActiveRecord as DataRecord).DataItem).Row.ItemArray[2].ToString()), ds.Tables[1].Rows[0]["stt_rec0"].ToString(), false); // format lại kiểu hiển thị chỉ cần format bên trái
                    }                    
                    // A value that is blank after removing spaces is stored as empty in both the
                    // local stt_rec0 and frm.Stt_rec0.
                    if (stt_rec0.Replace(" ", "") == "")
                    {
                        stt_rec0 = frm.Stt_rec0 = ""; // trả ra giá trị khác trắng thì luôn mới thêm <=> sẽ ghi vào cp_pbo
                    }
                    else
                    {
                        frm.Stt_rec0 = stt_rec0;
                    }
                }
                else
                {
                    // With a single row, the local stt_rec0 keeps that row's column 2 for the
                    // reload after the dialog, while the form gets an empty Stt_rec0.
                    stt_rec0 = (((DataRowView)(eventActiveRecord as DataRecord).DataItem).Row.ItemArray[2].ToString());
                    frm.Stt_rec0 = "";
                }
            }

            // The title depends on M_LAN being "V". SetSource hands both result tables to the form
            // before ShowDialog blocks until the form closes.
            frm.ShowInTaskbar = false;
            frm.Title = M_LAN.Equals("V") ? "Phan bo tien da tra cho cac hoa don" : "Allocation of payment for bills";
            
            frm.SetSource(ds.Tables[0], ds.Tables[1]);
            ((JalroTra.Form)frm).ShowDialog();

            // sau khi phan bo xong cần gắn lại so_ct_pb
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // phải bắt bằng Dispatcher vì sau khi đóng form phải bắt chậm lại

                    var cmd1 = new SqlCommand("SELECT so_ct_pb FROM " + StartUpTrans.DmctInfo["m_ctgtdbf"].ToString() + " WHERE stt_rec = @Stt_rec AND RTRIM(LTRIM(stt_rec0)) = @stt_rec0");

                    // The table name is read from DmctInfo["m_ctgtdbf"] and concatenated into the
                    // query; only the keys are parameters.
                    cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = p_stt_rec;
                    // stt_rec0 is sent with every space removed and compared with the column
                    // trimmed at both ends, so padding on either side does not stop the match.
                    cmd1.Parameters.Add("@stt_rec0", SqlDbType.VarChar, 50).Value = stt_rec0.Replace(" ", "");

                    var dt = DalnoLio.Sql.ExcuteReader(cmd1);

                    // Setting lblSo_ct_pb.Text raises lblSo_ct_pb_TextChanged, which rebuilds the
                    // links; with no matching row the label is cleared.
                    if (dt != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                        lblSo_ct_pb.Text = dt.Tables[0].Rows[0][0].ToString();
                    else
                        lblSo_ct_pb.Text = "";
                }), DispatcherPriority.Background, new object[] { });
        }

        /// <summary>
        /// Rebuilds the link panel from the label text. tblpb is reset first so that TablePB
        /// queries again on the next click. Links are built only when DrillDownType is "1";
        /// otherwise the panel stays empty and the label keeps its visibility.
        /// </summary>
        private void lblSo_ct_pb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(pnlSo_ct_pb == null) return;
            pnlSo_ct_pb.Children.Clear();
            tblpb = null;
            if (BrowseHelper.DrillDownType != "1") return;
            var tb = sender as TextBox;
            // The label is hidden and replaced by one blue underlined TextBlock for each non-empty
            // number, and every item except the last keeps a trailing comma. Example: "A, ,B"
            // gives "A," and "B", because the blank middle item is skipped.
            lblSo_ct_pb.Visibility = Visibility.Hidden;
            if (tb.Text.Trim() == "") return;
            var items = tb.Text.Trim().Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i].Trim();
                if (item == "") continue;
                if (i < items.Length - 1) item += ',';

                var tblock = new TextBlock();
                tblock.Text = item;
                tblock.Foreground = Brushes.Blue;
                tblock.Margin = new Thickness(0, 0, 5, 0);
                tblock.Cursor = Cursors.Hand;
                tblock.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_pb.Children.Add(tblock);
            }

        }

        /// <summary>
        /// Loads on first use and caches in tblpb the cttt30 rows whose stt_rec_tt points at a row
        /// with stt_rec_pn equal to Stt_rec. The cache lasts until lblSo_ct_pb_TextChanged clears
        /// it.
        /// </summary>
        System.Data.DataTable TablePB
        {
            get
            {
                if (tblpb != null) return tblpb;

                string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 FROM cttt30 a JOIN cttt30 b ON a.stt_rec_tt = b.stt_rec WHERE b.stt_rec_pn = @stt_rec_pn";
                var cmd = new System.Data.SqlClient.SqlCommand(sql);
                cmd.Parameters.AddWithValue("@stt_rec_pn", Stt_rec);
                tblpb = DalnoLio.Sql.ExcuteReader(cmd).Tables[0];
                return tblpb;
            }
        }

        /// <summary>
        /// Trims the trailing comma from the clicked number and finds it by trimmed so_ct in
        /// TablePB; a number that is not found does nothing. Rows with ma_ct "DMO" drill down
        /// through BrowseHelper with the key "so_ct_" plus the lowercased code; all other rows open
        /// the voucher for editing.
        /// </summary>
        private void pnlSo_ct_pb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var tb = e.Source as TextBlock;
            string sct = tb.Text.Trim(',');
            DataRow r = TablePB.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == sct);
            if (r == null) return;
            var ma_ct_this = r["ma_ct"].ToString();
            var stt_rec_this = r["stt_rec"].ToString();
            if (ma_ct_this != "DMO")
                SysFunc.EditVoucherFromBrowse(ma_ct_this, stt_rec_this, SysObj.M_ProcessName);
            else
            {
                var ds = "so_ct_" + ma_ct_this.Trim().ToLower();
                BrowseHelper.DrillDownCodeBy(ds, stt_rec_this);
            }
        }
 
        /// <summary>
        /// Reloads so_ct_pb for the newly activated GrdCtgt row, using its columns 1 and 2 as
        /// stt_rec and stt_rec0, which refreshes the links through the label's TextChanged handler.
        /// Activations of records other than DataRecord are ignored.
        /// </summary>
        private void GrdCtgt_RecordActivated(object sender, RecordActivatedEventArgs e) 
        {
            var eventActiveRecord = (GrdCtgt.ActiveRecord) as DataRecord;
            if (eventActiveRecord != null)
            {
                var stt_rec = (((DataRowView)(object)eventActiveRecord.DataItem).Row.ItemArray[1].ToString());
                var stt_rec0 = (((DataRowView)(object)eventActiveRecord.DataItem).Row.ItemArray[2].ToString());

                var cmd1 = new SqlCommand("SELECT so_ct_pb FROM " + StartUpTrans.DmctInfo["m_ctgtdbf"].ToString() + " WHERE stt_rec = @Stt_rec AND RTRIM(LTRIM(stt_rec0)) = @stt_rec0");

                cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = stt_rec;
                cmd1.Parameters.Add("@stt_rec0", SqlDbType.VarChar, 50).Value = stt_rec0.Replace(" ", "");
                
                var dt = DalnoLio.Sql.ExcuteReader(cmd1);

                if (dt != null && dt.Tables.Count> 0 && dt.Tables[0].Rows.Count > 0)
                    lblSo_ct_pb.Text = dt.Tables[0].Rows[0][0].ToString();
                else
                    lblSo_ct_pb.Text = "";
            }
       }

       #endregion

        /// <summary>
        /// Builds a table of entries in mirrored pairs, each pair swapping tk with tk_du and debit
        /// with credit. It then keeps the rows whose tk matches the header's ma_nx and returns
        /// their distinct tk_du values joined with ", " in dstk_no and the sum of their t_co in
        /// tien. When tables 1 and 2 have no rows, it returns an empty list and zero.
        /// </summary>
        private TT_Tkkt get_tienTKKT()
        {
            var tt_tkkt = new TT_Tkkt();
            tt_tkkt.dstk_no = "";
            tt_tkkt.tien = 0;
            var dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn("tk", typeof(string)));
            dt.Columns.Add(new DataColumn("tk_du", typeof(string)));
            dt.Columns.Add(new DataColumn("t_no", typeof(decimal)));
            dt.Columns.Add(new DataColumn("t_co", typeof(decimal)));
            var dtCttt30 = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();
            var dtcttt31 = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
            var dtCttt32 = StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable();
            var num = dtcttt31.Rows.Count;
            var num2 = dtCttt32.Rows.Count;
            if (num == 0 && num2 == 0)
            {
                return tt_tkkt;
            }
            // For each row of table 1, the first entry debits tk_vt against ma_nx. It uses tien_nt
            // when tk_i is blank or equals ma_nx and ma_kh_i is blank or equals ma_kh, and
            // tien_nt0 otherwise. row2 credits ma_nx by the same amount.
            for (var i = 0; i < num; i++)
            {
                var row = dt.NewRow();
                var row2 = dt.NewRow();
                row["tk"] = dtcttt31.Rows[i]["tk_vt"].ToString();
                row["tk_du"] = dtCttt30.Rows[0]["ma_nx"].ToString();
                if ((dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals("") || dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_nx"].ToString().Trim())) && (dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    row["t_no"] = decimal.Parse(dtcttt31.Rows[i]["tien_nt"].ToString());
                }
                else
                {
                    row["t_no"] = decimal.Parse(dtcttt31.Rows[i]["tien_nt0"].ToString());
                }
                row["t_co"] = 0;
                row2["tk"] = dtCttt30.Rows[0]["ma_nx"].ToString();
                row2["tk_du"] = dtcttt31.Rows[i]["tk_vt"].ToString();
                row2["t_no"] = 0;
                row2["t_co"] = (decimal)row["t_no"];
                dt.Rows.Add(row);
                dt.Rows.Add(row2);
                // The second pair uses tk_i, or ma_nx when tk_i is blank, as row3's tk, or an
                // empty tk when the test fails. row3 credits cp_nt when the next test holds and
                // zero otherwise, and row4 mirrors row3 as a debit.
                var row3 = dt.NewRow();
                var row4 = dt.NewRow();
                if (!(dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals("") || dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_nx"].ToString().Trim())) || (!dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    row3["tk"] = (string.IsNullOrEmpty(dtCttt30.Rows[0]["tk_i"].ToString().Replace(" ", "")) ? dtCttt30.Rows[0]["ma_nx"].ToString() : dtCttt30.Rows[0]["tk_i"].ToString());
                }
                else
                {
                    row3["tk"] = "";
                }
                row3["tk_du"] = dtcttt31.Rows[i]["tk_vt"].ToString();
                if (!(dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals("") || dtCttt30.Rows[0]["tk_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_nx"].ToString().Trim())) || (!dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") && !dtCttt30.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dtCttt30.Rows[0]["ma_kh"].ToString().Trim())))
                {
                    row3["t_co"] = decimal.Parse(dtcttt31.Rows[i]["cp_nt"].ToString());
                }
                else
                {
                    row3["t_co"] = 0;
                }
                row3["t_no"] = 0;
                row4["tk"] = row3["tk_du"];
                row4["tk_du"] = row3["tk"];
                row4["t_no"] = row3["t_co"];
                row4["t_co"] = 0;
                dt.Rows.Add(row3);
                dt.Rows.Add(row4);
            }
            // Each row of table 2 adds a credit from tk_du against tk_thue_no for t_thue_nt, or
            // zero when the header's px_gia_dd is "0"; row6 mirrors it as a debit.
            for (var j = 0; j < num2; j++)
            {
                var row5 = dt.NewRow();
                row5["tk"] = dtCttt32.Rows[j]["tk_du"].ToString();
                row5["tk_du"] = dtCttt32.Rows[j]["tk_thue_no"].ToString();
                row5["t_no"] = 0;
                row5["t_co"] = (dtCttt30.Rows[0]["px_gia_dd"].ToString().Trim().Equals("0") ? 0m : decimal.Parse(dtCttt32.Rows[j]["t_thue_nt"].ToString()));
                dt.Rows.Add(row5);
                var row6 = dt.NewRow();
                row6["tk"] = row5["tk_du"];
                row6["tk_du"] = row5["tk"];
                row6["t_no"] = row5["t_co"];
                row6["t_co"] = 0;
                dt.Rows.Add(row6);
            }
            // The LIKE filter uses ma_nx with its spaces removed, so only entries whose tk matches
            // that pattern remain.
            dt.DefaultView.RowFilter = "tk like '" + dtCttt30.Rows[0]["ma_nx"].ToString().Replace(" ", "") + "'";
            var dataTable = dt.DefaultView.ToTable();
            num = dataTable.Rows.Count;
            var flag = true;
            for (var k = 0; k < num; k++)
            {
                // Contains tests for a substring, so a tk_du that already appears inside the list
                // is not added again; t_co is still summed for every filtered row. Example:
                // filtered rows with tk_du A and B and t_co 100 and 50 give "A, B" and 150.
                if (!tt_tkkt.dstk_no.Contains(dataTable.Rows[k]["tk_du"].ToString().Trim()))
                {
                    if (flag)
                    {
                        tt_tkkt.dstk_no += dataTable.Rows[k]["tk_du"].ToString().Trim();
                        flag = false;
                    }
                    else
                    {
                        tt_tkkt.dstk_no = tt_tkkt.dstk_no + ", " + dataTable.Rows[k]["tk_du"].ToString().Trim();
                    }
                }
                tt_tkkt.tien += decimal.Parse(dataTable.Rows[k]["t_co"].ToString());
            }
            return tt_tkkt;
        }
    }
}
