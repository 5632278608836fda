/*
 * Handles the voucher commands of a transaction form: creating a new voucher, editing, copying,
 * printing, checking customer data needed for e-invoices and setting the invoice exchange rate.
 * Header rows live in the POST table and lines in PSQL2 of StartUpTrans.DsTrans.
 * StartUp.DataFilter(stt_rec) narrows the default views to one voucher, so DefaultView[0] is the
 * active header. iRow and iOldRow track the current and previous header positions, and DsVitual
 * holds a snapshot taken before each change. Focus and lookup work is queued on the Dispatcher at
 * Background priority so that it runs after pending binding and layout.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using JalroTra;
using System;
using System.Data;
using System.Windows;
using LorlaNor;
using SmErrorLib;
using System.Data.SqlClient;
using SmDefine;
using Infragistics.Windows.DataPresenter;
namespace Insoctpxf
{
  /// <summary>
  /// Interaction logic for FrmInsoctpxf.xaml
  /// </summary>
  public partial class FrmInsoctpxf : FormTrans
  {
    #region Vou_SetControl

    /// <summary>
    /// Builds one header row and one empty line for a fresh voucher number. If NewTrans returns no
    /// number, nothing is added, but LoadButtonPhatHanh still runs. Any exception is passed to
    /// ErrorLog.CatchMessage.
    /// </summary>
    private void V_Moi()
    {
      try
      {
        currActionTask = ActionTask.Add;
        string stt_rec = DataProvider.NewTrans(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
        if (!string.IsNullOrEmpty(stt_rec))
        {
          // DsVitual copies the dataset before the new rows are added.
          DsVitual = StartUpTrans.DsTrans.Copy();
          #region Khởi tạo phiếu tạm
          DataRow phNew = StartUpTrans.DsTrans.Tables["POST"].NewRow();
          phNew["stt_rec"] = stt_rec;
          phNew["ma_ct"] = StartUpTrans.Ma_ct;
          // With more than one header loaded, the transaction code is taken from the header now in
          // view. Otherwise it comes from the voucher-type defaults in DmctInfo.
          phNew["ma_gd"] = (StartUpTrans.DsTrans.Tables["POST"].Rows.Count > 1) ? StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ma_gd"].ToString() : StartUpTrans.DmctInfo["ma_gd"].ToString();

          // The date typed in txtNgay_ct is kept only if CheckValidNgayKs accepts it. Otherwise
          // today's date is used.
          if (LorlaNor.SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, txtNgay_ct.dValue))
            phNew["ngay_ct"] = txtNgay_ct.dValue.Date;
          else
            phNew["ngay_ct"] = DateTime.Now.Date;
          // A single loaded header means the currency and series come from the voucher-type
          // defaults. Otherwise they are taken from row iRow, and its ma_qs is passed to GetDMQS.
          if (StartUpTrans.DsTrans.Tables["POST"].Rows.Count == 1)
          {
            phNew["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
            phNew["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(phNew["ngay_ct"]), StartUpTrans.M_User_Id);
          }
          else
          {
            phNew["ma_nt"] = StartUpTrans.DsTrans.Tables["POST"].Rows[iRow]["ma_nt"];
            phNew["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(phNew["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables["POST"].Rows[iRow]["ma_qs"].ToString().Trim());
          }

          // For the base currency both rates are 1. For any other currency only ty_giaf is looked
          // up by currency and voucher date, and ty_gia is left unset.
          if (phNew["ma_nt"].ToString().Trim().Equals(JalroTra.Sys.Option.M_MA_NT0))
          {
            phNew["ty_gia"] = 1;
            phNew["ty_giaf"] = 1;
          }
          else
            phNew["ty_giaf"] = Insoctpxf.StartUp.GetRates(phNew["ma_nt"].ToString().Trim(), Convert.ToDateTime(phNew["ngay_ct"]).Date);

          // The new voucher starts with no e-invoice template, serial, number or status.
          phNew["sd_hddt_yn"] = 0;
          phNew["tinh_trang_hddt"] = 0;
          phNew["mau_hddt"] = System.DBNull.Value;
          phNew["so_seri_hddt"] = System.DBNull.Value;
          phNew["so_ct_hddt"] = System.DBNull.Value;
          phNew["ma_tt"] = System.DBNull.Value;

          phNew["status"] = StartUpTrans.DmctInfo["ma_post"]; //Default trạng thái phiếu nháp
          phNew["sl_in"] = 0;


          phNew["xu_ly_hddt"] = 0;
          phNew["isrecieve_mail"] = 0;
          phNew["sua_tien"] = 0;
          phNew["px_gia_dd"] = 1;
          phNew["t_tien"] = 0;
          phNew["t_tien_nt"] = 0;
          phNew["t_thue_nt"] = 0;
          phNew["t_thue"] = 0;
          phNew["t_tt_nt"] = 0;
          phNew["t_tt"] = 0;
          phNew["ma_ms"] = StartUp.M_ma_ms;
          phNew["is_qlinso"] = 1;
          #region Detail
          DataRow ctNew = StartUpTrans.DsTrans.Tables["PSQL2"].NewRow();
          ctNew["stt_rec"] = stt_rec;
          // The first line gets sequence 1, formatted with M_FORMAT_STT_REC0.
          ctNew["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, 1);
          ctNew["ma_ct"] = StartUpTrans.Ma_ct;
          // Unlike the header, the line date is checked only for an empty editor value, not for
          // validity.
          ctNew["ngay_ct"] = ((txtNgay_ct as ValueEditor).Value == null) ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
          ctNew["gia_nt"] = 0;
          ctNew["tien_nt"] = 0;
          ctNew["gia"] = 0;
          ctNew["tien"] = 0;
          ctNew["ton13"] = 0;
          LoadDmfixDmkho(ctNew, "ma_kho_i");
          #endregion
          // Both rows are added only after every field is set, so the tables never hold a
          // half-filled voucher.
          StartUpTrans.DsTrans.Tables["POST"].Rows.Add(phNew);
          StartUpTrans.DsTrans.Tables["PSQL2"].Rows.Add(ctNew);
          iOldRow = iRow;
          // The new header is the last row, so iRow moves there. DataFilter then makes
          // DefaultView[0] refer to it for the calls that follow.
          iRow = StartUpTrans.DsTrans.Tables["POST"].Rows.Count - 1;
          StartUp.DataFilter(stt_rec);
          #endregion
          this.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ma_nt"].ToString());

          IsInEditMode.Value = true;
          TabInfo.SelectedIndex = 0;
          // After binding, the series lookup runs so that sd_hddt_yn can follow the series'
          // is_hddt flag, and the focus then moves to the customer field.
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
          {
            txtMa_qs.SearchInit();
            var dr = txtMa_qs.RowResult;
            if (dr != null)
              StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(dr["is_hddt"]);
            txtMa_kh.IsFocus = true;
          }
    ));
        }
        LoadButtonPhatHanh();
      }
      catch (Exception ex)
      {
        ErrorLog.CatchMessage(ex);
      }
    }

    /// <summary>
    /// With no headers loaded, message 1015 is shown and edit mode is not entered.
    /// LoadButtonPhatHanh runs in both cases.
    /// </summary>
    private void V_Sua()
    {
      if (StartUpTrans.DsTrans.Tables["POST"].Rows.Count == 0)
      {
        ExMessageBox.Show(1015, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      else
      {
        txtMa_kh.IsFocus = true;
        currActionTask = ActionTask.Edit;
        UpdateTonKho();
        // The snapshot holds only the rows of the filtered views, that is, the current voucher,
        // not the whole dataset.
        DsVitual = new DataSet();
        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables["POST"].DefaultView.ToTable());
        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables["PSQL2"].DefaultView.ToTable());
        this.IsVisibilityFieldsXamDataGridBySua_Tien();
        TabInfo.SelectedIndex = 0;

        IsInEditMode.Value = true;
        IsInEInvoice.Value = IsEInvoice;
        // Voucher_Ma_nt0 is true when the voucher currency equals the base currency.
        Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
        Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ma_nt"].ToString();
      }
      LoadButtonPhatHanh();
    }
    /// <summary>
    /// A copy needs a current voucher with a number, and it goes ahead only when FrmCopy returns
    /// true. In any language other than "V", the dialog title is set to English.
    /// </summary>
    private void V_Copy()
    {
      if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["stt_rec"].ToString().Trim()))
        return;
      FrmCopy frm = new FrmCopy();
      if (M_LAN != "V")
        frm.Title = "Copy";
      if (frm.ShowDialog() != true)
        return;
      OnCopy(); LoadButtonPhatHanh();
    }
    /// <summary>
    /// Clones header row iRow and its lines under a new number, clearing the e-invoice data, links
    /// and amounts. If NewTrans gives no number, it returns before changing anything.
    /// </summary>
    private void OnCopy()
    {
      currActionTask = ActionTask.Copy;
      string stt_rec = DataProvider.NewTrans(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
      if (string.IsNullOrEmpty(stt_rec))
        return;
      DsVitual = StartUpTrans.DsTrans.Copy();
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
      { txtMa_kh.IsFocus = true; }
      ));
      DataRow phCopy = StartUpTrans.DsTrans.Tables["POST"].NewRow();
      #region Copy PHIEU
      // Assigning ItemArray copies every column value of the source header into the new row. The
      // fields below are then overwritten.
      phCopy.ItemArray = StartUpTrans.DsTrans.Tables["POST"].Rows[iRow].ItemArray;
      // The e-invoice flag is copied from the source unless M_SD_HDDT is "0".
      if (StartUp.M_SD_HDDT.Equals("0"))
        phCopy["sd_hddt_yn"] = 0;
      phCopy["tinh_trang_hddt"] = 0;
      phCopy["convert_hddt"] = 0;
      phCopy["mau_hddt"] = System.DBNull.Value;
      phCopy["so_seri_hddt"] = System.DBNull.Value;
      phCopy["so_ct_hddt"] = System.DBNull.Value;
      phCopy["ma_hddt"] = System.DBNull.Value;
      phCopy["ma_tt"] = System.DBNull.Value;
      phCopy["ty_gia_hd"] = System.DBNull.Value;
      phCopy["ten_kh_thue"] = "";
      phCopy["is_show_vat"] = 0;
      phCopy["so_ct_hddt0"] = System.DBNull.Value;
      phCopy["so_seri_hddt0"] = System.DBNull.Value;
      phCopy["mau_hddt0"] = System.DBNull.Value;
      phCopy["stt_rec"] = stt_rec;
#region FrmCopy
      // Both dates come from the date chosen in FrmCopy.
      phCopy["ngay_ct"] = FrmCopy.ngay_ct;
      phCopy["ngay_lct"] = FrmCopy.ngay_ct;
#endregion
phCopy["status"] = StartUpTrans.DmctInfo["ma_post"]; //Default trạng thái phiếu nháp
      phCopy["sl_in"] = 0;
      phCopy["xu_ly_hddt"] = 0;
      phCopy["gc_dc_hddt"] = string.Empty;
phCopy["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(phCopy["ngay_ct"]), StartUpTrans.M_User_Id, phCopy["ma_qs"].ToString().Trim());
      // A new voucher number is drawn only when a series exists. so_cttmp mirrors the result.
      if (phCopy["ma_qs"].ToString().Trim() != "")
        phCopy["so_ct"] = GetNewSoct(JalroTra.StartupBase.SysObj, phCopy["ma_qs"].ToString());
      else
        phCopy["so_ct"] = "";
      phCopy["so_cttmp"] = phCopy["so_ct"];
      phCopy["doc_ids"] = "";
      phCopy["doc_files"] = "";
      phCopy["is_qlinso"] = 1;
      phCopy["t_tien_nt"] = 0;
      phCopy["t_tien"] = 0;
      phCopy["t_thue_nt"] = 0;
      phCopy["t_thue"] = 0;

      
      // If the series issues e-invoices, the template, the serial and an invoice number are filled
      // in. The number is so_ct left-padded with spaces to the database length of so_ct, so "12"
      // with length 12 becomes ten spaces followed by 12.
      txtMa_qs.SearchInit();
      var dr = txtMa_qs.RowResult;
      if (dr != null && (int)GetSd_hddt_yn(dr["is_hddt"]) == 1)
      {
        phCopy["mau_hddt"] = dr["mau_hd"].ToString();
        phCopy["so_seri_hddt"] = dr["so_seri"].ToString();
        phCopy["so_ct_hddt"] = phCopy["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
      }
      StartUpTrans.DsTrans.Tables["POST"].Rows.Add(phCopy);
      #endregion
      #region Copy CHITIET
      // The detail view is still filtered to the source voucher, because DataFilter is called only
      // later. ToTable therefore returns the lines to copy.
      if (StartUpTrans.DsTrans.Tables["PSQL2"].DefaultView.Count > 0)
      {
        DataTable dtView = StartUpTrans.DsTrans.Tables["PSQL2"].DefaultView.ToTable();

        DataTable _dt_tk_vt = GetListTk_vt(dtView, "ma_kho_i", "ma_vt");
        // FindRows searches on the sort keys, so this sort must list warehouse then item in the
        // same order as the key array below.
        _dt_tk_vt.DefaultView.Sort = "ma_kho,ma_vt";
        foreach (DataRow dr1 in dtView.Rows)
        {
          // Each line is moved to the new number, unlinked from the receipt fields, and has its
          // prices and amounts zeroed.
          dr1["stt_rec"] = stt_rec;
          dr1["stt_rec_pn"] = "";
          dr1["stt_rec0pn"] = "";
          dr1["so_ct_pn"] = "";

          dr1["tien_nt"] = 0;
          dr1["tien"] = 0;
          dr1["thue_nt"] = 0;
          dr1["thue"] = 0;
          dr1["gia_nt"] = 0;
          dr1["gia"] = 0;
          string _ma_kho = dr1["ma_kho_i"].ToString().Trim();
          string _ma_vt = dr1["ma_vt"].ToString().Trim();
          DataRowView[] ptd1;
          ptd1 = _dt_tk_vt.DefaultView.FindRows(new object[] { _ma_kho, _ma_vt });
          // When no account is found for the warehouse and item, or the account found is blank,
          // the account copied from the source line stays.
          if (ptd1.Length == 0)
            continue;
          string _tk_vt = ptd1[0]["tk_vt"].ToString().Trim();
          if (_tk_vt != "")
            dr1["tk_vt"] = _tk_vt;
        }

        // Columns of dtView that PSQL2 lacks are ignored during the merge.
        StartUpTrans.DsTrans.Tables["PSQL2"].Merge(dtView, true, MissingSchemaAction.Ignore);
      }
      #endregion
      iOldRow = iRow;
      iRow = StartUpTrans.DsTrans.Tables["POST"].Rows.Count - 1;
      StartUp.DataFilter(stt_rec);
      this.IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ma_nt"].ToString());
      IsInEditMode.Value = true;
      // Once the rows are bound, the customer lookup and lost-focus handler run with IsDataChanged
      // false. The nested BeginInvoke sets it back to true only after this queued work has
      // finished.
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
      {
        txtMa_kh.SearchInit();
        txtMa_kh.IsDataChanged = false;
        txtMa_kh_PreviewLostFocus(txtMa_kh, null);
        StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["isrecieve_mail"] = 0;
        CopyVATInfoInPh();
        txtMa_kh.IsFocus = true;
        UpdateTonKho();
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
        {
          txtMa_kh.IsDataChanged = true;
        }
        ));
      }
      ));
      TabInfo.SelectedIndex = 0;
    }
    #region Vou_In
    /// <summary>
    /// Resolves the series row for printing. When the lookup control has no result, it falls back
    /// to GetDmqsInfo with the typed code.
    /// </summary>
    private void V_In()
    {
      FrmIn frm_In = new FrmIn(IsNd51);
      if (M_LAN != "V")
        frm_In.Title = "Print";
      txtMa_qs.SearchInit();
      StartUp.qsResult = txtMa_qs.RowResult;
      if (StartUp.qsResult == null)
        StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
      // In the print header, the customer name is replaced with the invoice name where one is
      // given.
      foreach (DataRow dr in frm_In.dsSource.Tables["TablePH"].Rows)
      {
        if (!string.IsNullOrEmpty(dr["ten_kh_thue"].ToString()))
          dr["ten_kh"] = dr["ten_kh_thue"];
      }
      frm_In.ShowDialog();
    }
    #endregion
    /// <summary>
    /// Each invoice field that is blank after trimming takes the customer-catalog value (the _dmkh
    /// column). Fields already filled are kept.
    /// </summary>
    void UpdateVAT2Post()
    {
      DataRowView rowPH = StartUpTrans.DsTrans.Tables["POST"].DefaultView[0];
      if (rowPH["ten_kh_thue"].ToString().Trim() == "")
        rowPH["ten_kh_thue"] = rowPH["ten_kh_dmkh"].ToString();
      if (rowPH["dia_chi"].ToString().Trim() == "")
        rowPH["dia_chi"] = rowPH["dia_chi_dmkh"].ToString();

      if (rowPH["ma_so_thue"].ToString().Trim() == "")
        rowPH["ma_so_thue"] = rowPH["ma_so_thue_dmkh"].ToString();

      if (rowPH["e_mail_hddt"].ToString().Trim() == "")
        rowPH["e_mail_hddt"] = rowPH["e_mail_hddt_dmkh"].ToString();
    }
    /// <summary>
    /// When _result is false, only the lookup is refreshed and false is returned. Otherwise the
    /// method may ask for missing customer data, then copies catalog values into the header and,
    /// for e-invoices, checks that the customer is registered.
    /// </summary>
    private bool checkValidMakh(bool _result)
    {
      var result = _result;
      DataRowView rowPH = StartUpTrans.DsTrans.Tables["POST"].DefaultView[0];
      txtMa_kh.SearchInit();
      if (result)
      {
        if (txtMa_kh.RowResult == null)
          txtMa_kh.SearchInit();
        // Applies when the looked-up customer lacks a tax code, address or name, or lacks an
        // e-mail while the voucher uses e-invoices.
        if ((txtMa_kh.RowResult != null
          && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim())
            || string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim())
            || string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
            || (rowPH["sd_hddt_yn"].ToString().Trim() == "1")
              && (string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim()))
          )) && result)
        {
          var isShow = false;
          if (string.IsNullOrEmpty(rowPH["ma_so_thue"].ToString().Trim())
            || string.IsNullOrEmpty(rowPH["dia_chi"].ToString().Trim())
            || string.IsNullOrEmpty(rowPH["ten_kh_thue"].ToString().Trim()))
            isShow = true;
          // The dialog is never shown when sua_ma_kh is false or sua_kh_thue is "1".
          if (!this.sua_ma_kh || rowPH["sua_kh_thue"].ToString().Trim() == "1")
            isShow = false;
          // For an e-invoice customer with a tax code but no e-mail anywhere, the dialog is
          // suppressed when isrecieve_mail is "1". Otherwise, if CheckKhHddt returns no row,
          // message 7210 is shown and the dialog is forced.
          if ((rowPH["sd_hddt_yn"].ToString().Trim() == "1") && rowPH["ma_so_thue_dmkh"].ToString().Trim() != "")
          {
            if (rowPH["e_mail_hddt_dmkh"].ToString().Trim() == "" && rowPH["e_mail_hddt"].ToString().Trim() == "")
            {
              if (rowPH["isrecieve_mail"].ToString().Trim() != "1")
              {
                DataSet ds1 = CheckKhHddt(rowPH["ma_kh"].ToString().Trim());
                if (ds1.Tables.Count == 0 || ds1.Tables[0].Rows.Count == 0)
                {
                  isShow = true;
                  ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
              }
              else
                isShow = false;
            }
          }
          if (isShow)
          {
            result = ShowFrmKHInfo();
            // If the dialog is cancelled, the method returns false before UpdateVAT2Post runs.
            if (!result)
              return result;
          }
        }
        UpdateVAT2Post();
        if (result && (StartUp.M_SD_HDDT.Equals("1") && rowPH["sd_hddt_yn"].ToString() == "1" && rowPH["ma_kh"].ToString() != string.Empty))
        {
          // Skipped for provider codes 1, 3, 4 and 5. For other providers, a customer with no
          // CheckKhHddt row fails validation and focus returns to the customer field.
          if (StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
          {
            DataSet ds = CheckKhHddt(rowPH["ma_kh"].ToString().Trim());
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
              ExMessageBox.Show(999, "Khách hàng [" + StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
              result = false;
              txtMa_kh.IsFocus = true;
            }
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Runs stored procedure CheckKhHddt with parameters. A null customer code is sent as an empty
    /// string, and the unit code is sent trimmed.
    /// </summary>
    private DataSet CheckKhHddt(string ma_kh)
    {
      string strSql = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
      var cmdSql = new SqlCommand(strSql);
      cmdSql.Parameters.AddWithValue("@ma_kh", ma_kh ?? string.Empty);
      cmdSql.Parameters.AddWithValue("@ma_dvcs", JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim());
      return JalroTra.Sql.ExcuteReader(cmdSql);
    }
    #endregion




    /// <summary>
    /// Has no effect for e-invoices. With VND as the base currency, ty_gia_hd is 1 for VND and
    /// ty_giaf otherwise. With another base currency, it is set to 1 only for VND when
    /// M_RELEASED_FC is "1", and left unchanged in every other case.
    /// </summary>
    private void setTy_gia_hd(string ma_nt)
    {
      if (!IsEInvoice)
      {
        if (JalroTra.Sys.Option.M_MA_NT0.Equals("VND"))
        {
          if (ma_nt.Equals("VND"))
            StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ty_gia_hd"] = 1;
          else
            StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ty_giaf"];
        }
        else
        {
          if (StartUp.M_RELEASED_FC.Equals("1"))
          {
            if (ma_nt.Equals("VND"))
              StartUpTrans.DsTrans.Tables["POST"].DefaultView[0]["ty_gia_hd"] = 1;
          }
        }
      }
    }

  }
}
