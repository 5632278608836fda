/*
 * A filter dialog where the user enters a voucher code, a date range, a txtMa_qs value and a
 * number. On OK the inputs are checked, GetFilter turns them into a SQL WHERE string, and FrmView
 * is shown modally with that string. When FrmView closes, its isOk and dsHdm are copied onto this
 * form before it closes, so the caller can read them afterwards. Cancel and Escape close the form
 * with isOk false. The constructor sets the txtMa_qs lookup filter and stores the customer code
 * that GetFilter uses.
 */
using System;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using LorlaNor;
using SmReport;
using System.Data;

namespace ARCTHD7
{
  public partial class FrmARCTHD7Hd : FormFilter
  {
    #region Khai bao*
    public FrmView frm;
    public DataSet dsHdm;
    string ma_kh0 = string.Empty;
    public Boolean isOk = false;



    #endregion

    #region Main
    public FrmARCTHD7Hd(string ma_kh)
    {
      InitializeComponent();
      // The lookup lists only rows with status 1 and one of the listed voucher types that either
      // have no dmuserqs entry or are assigned to the current user id.
      txtMa_qs.Filter = @"status=1  AND [dbo].[ListExist](v_dmqshddt.ma_cts, 'HDA;HD1;HD3;HD4;HD7;HD8;HDR;PXF', ';') = 1
                                        AND ((NOT EXISTS(SELECT 1 FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs) 
                                        OR EXISTS (SELECT ma_qs FROM dmuserqs WHERE v_dmqshddt.ma_qs = dmuserqs.ma_qs 
                                        AND [user_id] = " + JalroTra.Sys.User.M_User_Id + ")))";

      // An empty customer code means GetFilter matches any ma_kh.
      ma_kh0 = ma_kh;
      // load language            
      this.Dispatcher
        .BeginInvoke(
        DispatcherPriority.Background, new Action(
        delegate
        {         
          // Queued at Background priority so it runs after the form is built; any language other
          // than V gets English button captions.
          if (!SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
          {
            cgv.pnlButton.btnOk.Content = "Ok";
            cgv.pnlButton.btnCancel.Content = "Cancel";
          }
        }));
    }

    #endregion

    #region Function
    private void Form_Loaded(object sender, RoutedEventArgs e)
    {
      txtMaCt.IsFocus=true;
    }

    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
    {
      // Date order is checked only when both dates are filled; a single date passes.
      if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()) && !string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
        if ((DateTime)txtNgay_ct_old.Value > (DateTime)txtNgay_ct_new.Value)
        {
          ExMessageBox.Show(845, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          txtNgay_ct_new.Focus();
          txtNgay_ct_new.SelectAll();
          return;
        }
      if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
      {
        ExMessageBox.Show(840, "Chưa vào mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        txtMaCt.IsFocus=true;
      }
      else if (!txtMaCt.CheckLostFocus())
      {
        ExMessageBox.Show(835, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        txtMaCt.IsFocus=true;
      }
      else
      {
        frm = new FrmView(GetFilter(), txtMaCt.Text.Trim());
        frm.Title = SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMaCt.RowResult["ten_ct"].ToString().Trim() : txtMaCt.RowResult["ten_ct2"].ToString().Trim());
        frm.LanguageID = "ARCTHD7_Listhdb";
        frm.ShowDialog();
        // Copied only after ShowDialog returns, so these values hold FrmView's outcome.
        isOk = frm.isOk;
        dsHdm = frm.dsHdm;
        Close();
      }
    }

    private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
    {
      isOk = false;
      Close();
    }

    private void Form_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        isOk = false;
        Close();
      }
    }

    string GetFilter()
    {
      int so_ct_len = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
      // Starting from 1=1 lets every later condition be appended with AND.
      string filter = "1=1";

      //Ngay chung tu
      if (txtNgay_ct_old.dValue != new DateTime())
      {
        // A default DateTime means the field is empty; dates are sent as yyyyMMdd, so 5 March 2024
        // becomes '20240305'.
        filter += " AND ngay_ct >= '" + string.Format(@"{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
      }
      if (txtNgay_ct_new.dValue != new DateTime())
      {
        filter += " AND ngay_ct <= '" + string.Format(@"{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
      }

      // ma chung tu
      if (!string.IsNullOrEmpty(txtMaCt.Text.Trim()))
      {
        filter += " AND ma_ct LIKE '%" + SqlText(txtMaCt.Text) + "%'";
        // The customer condition is added only together with the voucher code; an empty ma_kh0
        // adds LIKE '%%', which matches any non-null ma_kh.
        filter += ma_kh0 == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + SqlText(ma_kh0) + "'";
      }

      // so chung tu qshddt
      if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim()))
      {
        filter += " AND ma_qs LIKE '%" + SqlText(txtMa_qs.Text.Trim()) + "%'";
      }

      //so ct
      if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
      {
        filter += " AND so_ct LIKE '%" + SqlText(txtSo_ct.Text.Trim()) + "%'";
      }


        
        // For HD7, one more exclusion is taken from the first row of the current transaction's
        // first table; indexing throws if that view has no rows.
        if (txtMaCt.Text.Trim().Equals("HD7"))
            filter += " and so_ct !='" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";

        // Appended last and unconditionally, so every result keeps these status limits whatever
        // fields are filled.
        filter += " and tinh_trang_hddt not in (0,9) and [status] = 2";
      return filter;
    }

    static string SqlText(string value)
    {
      // Doubles single quotes so a value stays inside its SQL string literal, e.g. O'Neil becomes
      // O''Neil; null gives an empty string.
      return value == null ? string.Empty : value.Replace("'", "''");
    }

    #endregion

    private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      // Cleared first so that a code without a matching row leaves the name blank.
      tblTenCt.Text = "";
      if (txtMaCt.RowResult != null)
      {
        if (SmVoucherLib.StartUpTrans.M_LAN.ToUpper().Equals("V"))
          tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
        else
          tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
      }
    }

    private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      // With empty text the label keeps its previous value.
      if (!string.IsNullOrEmpty(txtMa_qs.Text))
      {
        if (txtMa_qs.RowResult != null)
          lblten_qs.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
        else
          lblten_qs.Text = string.Empty;
      }
    }

  }
}
