/*
 * Puts the collection voucher form into edit or add mode. V_Sua copies the voucher now shown into
 * DsVitual and sets the flags that control which fields can be edited. V_Moi gets an id, builds a
 * master row and one blank detail row, appends them to DsTrans, filters all three views to that id
 * and moves iRow to the new row. Both methods queue focus onto the customer code field at
 * background priority, so it is applied after pending layout work. ChkSuaTien_Click copies the
 * amount-override checkbox into its flag.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using ArapLib;
using Infragistics.Windows.Editors;
using DalnoLio;
using static DalnoLio.Sys;
using static DalnoLio.Sys.Data;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm : FormTrans
    {
        private void V_Sua()
        {
            // The check is on the master table's rows, not its filtered view; the lines below read
            // DefaultView[0].
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(260, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currActionTask = ActionTask.Edit;
            DsVitual = new DataSet();
            // DefaultView.ToTable copies only the rows visible under the current filter, so
            // DsVitual holds a separate copy of just the voucher being edited (master, detail and
            // tax tables).
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());
            IsInEditMode.Value = true;
            // The customer name stays editable when M_ong_ba is "1" or when the voucher's
            // doi_tac_dmkh is blank.
            CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || String.IsNullOrEmpty((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim())));
            var drv0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            Voucher_Ma_nt0.Text = drv0["ma_nt"].ToString();
            // Value is true only when the voucher currency equals the base currency M_MA_NT0.
            Voucher_Ma_nt0.Value = (drv0["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0));
            // Tax fields are editable only when no tax row has thue_ct "1". With no tax rows, Any
            // returns false, so the flag is true.
            IsInEditModeThue.Value = !(StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().Any(x => x["thue_ct"].ToString() == "1"));
            Dispatcher.BeginInvoke(new Action(() => { txtMa_kh.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = ChkSuaTien.IsChecked.Value;
            // The rate is recalculated only when the box is being unchecked and the sender's type
            // name is "CheckBox". A call with any other sender only syncs the flag.
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox")) CalculateTyGia();
        }

        private void V_Moi()
        {
            try
            {
                // A pending import takes priority: its first row's stt_rec is reused. Otherwise a
                // new id is requested for this voucher type and workstation.
                string newID = (StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0)
                    ? StartUp.DsImpInv.Tables[0].Rows[0]["stt_rec"].ToString().Trim()
                    : DataProvider.NewTrans(StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                currActionTask = ActionTask.Add;
                // With an empty id nothing is added, though currActionTask has already been set to
                // Add.
                if (!string.IsNullOrEmpty(newID))
                {
                    // The copy is taken before the new rows are appended, so DsVitual holds the
                    // dataset as it was before the add.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow tblMasterNewRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    tblMasterNewRow["stt_rec"] = newID;
                    tblMasterNewRow["ma_ct"] = StartupBase.Ma_ct;
                    tblMasterNewRow["co_nhac_viec"] = 0;
                    // The date typed on the form is used if CheckValidNgayKs accepts it; otherwise
                    // today's date is used.
                    if (SysFunc.CheckValidNgayKs(txtNgay_ct.dValue)) tblMasterNewRow["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else tblMasterNewRow["ngay_ct"] = DateTime.Now.Date;
                    // With exactly one master row, the currency comes from the voucher-type
                    // settings. Otherwise the currency and ma_qs of the voucher at iRow are
                    // carried over to the new one.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        tblMasterNewRow["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        tblMasterNewRow["ma_qs"] = GetDMQS(Convert.ToDateTime(tblMasterNewRow["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        tblMasterNewRow["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        tblMasterNewRow["ma_qs"] = GetDMQS(Convert.ToDateTime(tblMasterNewRow["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    // For the base currency both rates are 1. Otherwise only ty_giaf is filled
                    // from Dmnt.GetRates for that currency and date, and ty_gia is left unset.
                    if ((tblMasterNewRow["ma_nt"].ToString().Trim()).Equals(StartupBase.M_MA_NT0.Trim()))
                    {
                        tblMasterNewRow["ty_gia"] = 1;
                        tblMasterNewRow["ty_giaf"] = 1;
                    }
                    else tblMasterNewRow["ty_giaf"] = Dmnt.GetRates(tblMasterNewRow["ma_nt"].ToString().Trim(), Convert.ToDateTime(tblMasterNewRow["ngay_ct"]).Date);
                    tblMasterNewRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    tblMasterNewRow["t_tien_nt"] = 0;
                    tblMasterNewRow["t_tien"] = 0;
                    tblMasterNewRow["t_thue_nt"] = 0;
                    tblMasterNewRow["t_thue"] = 0;
                    tblMasterNewRow["t_tt_nt"] = 0;
                    tblMasterNewRow["t_tt"] = 0;
                    tblMasterNewRow["co_nhac_viec"] = 0;
                    // AddTable2
                    DataRow tblDetailNewRow = StartUpTrans.DsTrans.Tables[1].NewRow();
                    tblDetailNewRow["stt_rec"] = newID;
                    // The first detail line gets sequence 1, formatted with M_FORMAT_STT_REC0.
                    tblDetailNewRow["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, 1);
                    tblDetailNewRow["loai_hd"] = 0;
                    tblDetailNewRow["ma_ct"] = StartupBase.Ma_ct;
                    tblDetailNewRow["ngay_ct"] = (txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date);
                    tblDetailNewRow["ma_ms"] = "";
                    tblDetailNewRow["tien_nt"] = 0; tblDetailNewRow["tien"] = 0; tblDetailNewRow["thue_nt"] = 0; tblDetailNewRow["thue"] = 0;
                    tblDetailNewRow["is_tlphi"] = false; tblDetailNewRow["cp_khl_yn"] = 0;
                    // The rows are added only after every field is set.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(tblMasterNewRow);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(tblDetailNewRow);
                    // change view filter
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newID + "'";
                    iOldRow = iRow;
                    // The new row is the last row in the master table. iOldRow keeps the index of
                    // the previous voucher.
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1" || String.IsNullOrEmpty((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim())));
                    txtTen_kh.Text = "";
                    txtTenTK.Text = "";

                    TabInfo.SelectedIndex = 0;
                    comNhacviec.OnNew();
                    Dispatcher.BeginInvoke(new Action(() => { txtMa_kh.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so any changes made before the failure
                // remain.
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
