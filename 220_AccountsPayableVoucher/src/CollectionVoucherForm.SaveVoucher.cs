/*
 * Validates and saves one collection voucher held in the shared transaction data set, whose first
 * table is the header, second the debit detail lines and third the VAT invoice lines. V_Nhan
 * checks the header and each grid row, asking the user to confirm in some cases. It then
 * rebalances base-currency amounts and writes the header and both detail tables through the data
 * provider. A server-side check of the saved data follows, and when it passes the method records
 * the document number and reminders, logs the action and returns the form to view mode. Normal
 * saves run every check, while a sequence save skips most of the validation and field stamping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Controls.Events;
// using ZalsaNex.Database; (names nothing used; no such namespace)

using System.Windows.Media.Animation;
using DalnoLio;
// using DalnoLio.BalloonInformation; (names nothing used; no such namespace)
// using DalnoLio.CellEditor; (names nothing used; no such namespace)
using DalnoLio.ControlLib;
// using DalnoLio.DataSchemes; (names nothing used; no such namespace)
// using DalnoLio.DependencyObjects; (names nothing used; no such namespace)
// using DalnoLio.DS_Schemas; (names nothing used; no such namespace)
// using DalnoLio.EventArgs; (names nothing used; no such namespace)
// using DalnoLio.Events; (names nothing used; no such namespace)
// using DalnoLio.ExMessageHourGlass; (names nothing used; no such namespace)
// using DalnoLio.Grid; (names nothing used; no such namespace)
// using DalnoLio.InputManager; (names nothing used; no such namespace)
// using DalnoLio.SmEventArgs; (names nothing used; no such namespace)
// using DalnoLio.SmEvents; (names nothing used; no such namespace)
using static DalnoLio.Sys;
// using DalnoLio.XmlTable; (names nothing used; no such namespace)
using SmVcLib4;
// using SmVcLib4.Sys; (names nothing used; no such namespace)

namespace AccountsPayableVoucher
{
   public partial class CollectionVoucherForm 
    {

        /// <summary>
        /// Runs the save end to end and stops at the first blocking problem, either by returning at
        /// once or by setting hasError so that later stages skip. Any exception is passed to the
        /// error log, and the save ends at that point.
        /// </summary>
        private void V_Nhan()
        {
            // Every stage below sits inside this try, so a failure from the grids, the data
            // provider or the database ends the save through the catch at the bottom.
            try
            {

                string stt_rec = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // Set by checks that report a problem but do not return at once. Each later stage
                // tests it, so once it is true nothing is written and the finishing steps below do
                // not run.
                bool hasError = false;

                //--------------------------------- Chứng từ thường
                if (!IsSequenceSave)
                {
                    // Commits any cell still being edited in both grids, so that the row values
                    // read below include what the user just typed.
                    GoodsGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    VatGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // If focus is still inside an autocomplete box that belongs to a parent
                    // control, that control's lost-focus validation runs first. If it fails, the
                    // save stops without a message, leaving the user in the field.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete txtTemp = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txtTemp.ParentControl != null)
                        {
                            if (txtTemp.ParentControl.CheckLostFocus() == false) return;
                        }
                    }

                    // When the amount-edit option is checked and the voucher is in the base
                    // currency, each base amount is overwritten with its foreign-currency twin. A
                    // goods row with tien_nt 500 therefore also gets tien 500, and tax and total
                    // are copied the same way.
                    if (IsCheckedSua_tien.Value == true && StartupBase.M_MA_NT0.Equals(CurrencyCodeBox.Text))
                    {
                        for (int i = 0; i < GoodsGrid.Records.Count; i++)
                        {
                            CellCollection lstCell = (GoodsGrid.Records[i] as DataRecord).Cells;
                            lstCell["tien"].Value = lstCell["tien_nt"].Value;
                            lstCell["thue"].Value = lstCell["thue_nt"].Value;
                            lstCell["tt"].Value = lstCell["tt_nt"].Value;
                        }

                        // Applies the same copy to the VAT grid totals, so both grids agree once
                        // base and foreign amounts are meant to be equal.
                        for (int i = 0; i < VatGrid.Records.Count; i++)
                        {
                            CellCollection lstCell = (VatGrid.Records[i] as DataRecord).Cells;
                            lstCell["t_tien"].Value = lstCell["t_tien_nt"].Value;
                            lstCell["t_thue"].Value = lstCell["t_thue_nt"].Value;
                            lstCell["t_tt"].Value = lstCell["t_tt_nt"].Value;
                        }
                    }
                }

                //--------------------- Chứng từ thường 
                if (!IsSequenceSave)
                {
                    // A voucher with no debit lines is refused at once with a return, before any
                    // header check runs.
                    if (GoodsGrid.Records.Count == 0)
                    {
                        ExMessageBox.Show(265, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        GoodsGrid.Focus();
                        return;
                    }

                    //Kiểm tra mã khách hàng
                    if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                    {
                        ExMessageBox.Show(270, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_kh.IsFocus = true;
                        hasError = true;
                    }

                    else if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim()))
                    {
                        ExMessageBox.Show(275, "Chưa vào tài khoản có!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_nx.IsFocus = true;
                        hasError = true;
                    }

                    else if (txtNgay_ct.dValue == new DateTime())
                    {
                        ExMessageBox.Show(280, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        hasError = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU != null && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        hasError = true;
                        txtNgay_ct.Focus();

                    }

                    else if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_vt"].ToString().Trim()))
                    {
                        ExMessageBox.Show(285, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabInfo.SelectedIndex = 0;
                        GoodsGrid.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GoodsGrid.Focus();
                        hasError = true;
                    }

                    else if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(6101, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        hasError = true;
                        txtMa_qs.IsFocus = true;
                    }

                    else if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        ExMessageBox.Show(290, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // The voucher number text is trimmed after focus moves to it, so stray
                        // spaces are removed before the user edits it again.
                        txtSo_ct.Focus();
                        hasError = true;
                        txtSo_ct.Text = txtSo_ct.Text.Trim();
                    }

                // Tài khoản nợ khác rỗng
                bool hasErrMst = false;

                if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {

                    // Walks the debit lines in view order. The grid record at the same index is
                    // used for focusing, so view order and grid order are assumed to match.
                    for (int i = 0; i < SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        DataRowView drTemp = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[i];

                        // A line without a debit account ends the save and puts the cursor on that
                        // line's account cell.
                        if (string.IsNullOrEmpty(drTemp["tk_vt"].ToString().Trim()))
                        {
                            ExMessageBox.Show(285, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GoodsGrid.ActiveCell = (GoodsGrid.Records[i] as DataRecord).Cells["tk_vt"];
                            GoodsGrid.Focus();
                            return;
                        }

                        // kiểm tra mã số thuế
                        if (!SmVcLib4.StartUpTrans.M_MST_CHECK.Equals("0"))
                        {
                            if (!string.IsNullOrEmpty(drTemp["mst_t"].ToString().Trim()))
                            {
                                if (!SmLib4.SysFunc.CheckSumMaSoThue(drTemp["mst_t"].ToString().Trim()) && !hasErrMst)
                                {
                                    ExMessageBox.Show(320, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    hasErrMst = true;
                                    if (SmVcLib4.StartUpTrans.M_MST_CHECK.Equals("2")) return;
                                }
                            }
                        }

                        // kiểm tra mã thuế suất
                        if (!SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["loai_hd"].ToString().Trim().Equals("0"))
                        {
                            if (string.IsNullOrEmpty(drTemp["ma_thue_i"].ToString().Trim()))
                            {
                                ExMessageBox.Show(295, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                hasError = true;
                                GoodsTabItem.Focus();
                                GoodsGrid.ActiveCell = (GoodsGrid.Records[i] as DataRecord).Cells["ma_thue_i"];
                                GoodsGrid.Focus();
                                return;
                            }

                            //kiểm tra sự tồn tại mã thuế suất
                            if (!hasError && !SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["loai_hd"].ToString().Trim().Equals("0"))
                            {
                                if (!string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_thue_i"].ToString().Trim()))
                                {
                                    var presenter = CellValuePresenter.FromCell((GoodsGrid.Records[i] as DataRecord).Cells["ma_thue_i"]);
                                    if (presenter != null)
                                    {
                                        var txtBox = ControlFunction.GetAutoCompleteControl((presenter.Editor as ControlHostEditor));
                                        if (txtBox != null)
                                        {
                                            txtBox.SearchInit();
                                            if (txtBox.RowResult == null)
                                            {
                                                ExMessageBox.Show(784, "Mã thuế suất không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                hasError = true;
                                                GoodsTabItem.Focus();
                                                GoodsGrid.ActiveCell = (GoodsGrid.Records[i] as DataRecord).Cells["ma_thue_i"];
                                                GoodsGrid.Focus();
                                                return;
                                            }
                                        }
                                    }
                                }

                            }
                        }

                            // This sits outside the loai_hd test, so it applies to any line that
                            // has a tax rate code but no tax account. It does not return, so the
                            // loop goes on and the save is stopped later by hasError.
                            if (string.IsNullOrEmpty(drTemp["tk_thue_i"].ToString().Trim()) && !string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_thue_i"].ToString().Trim()))
                            {
                                if (!hasError)
                                {
                                    ExMessageBox.Show(325, "Chưa vào tk thuế, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    hasError = true;
                                    GoodsTabItem.Focus();
                                    // The index is copied into a local so the deferred action
                                    // below uses this line's index and not a later value of the
                                    // loop variable.
                                    int lineIndex = i;
                                    //Focus to cell
                                    GoodsGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                     , new Action(() =>
                                     {
                                         GoodsGrid.Focus();
                                         GoodsGrid.ActiveCell = (GoodsGrid.Records[lineIndex] as DataRecord).Cells["tk_thue_i"];
                                         GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode); //active Cell
                                     }));
                                }
                            }

                            //Hóa đơn không rỗng
                            if (!hasError && drTemp["loai_hd"].ToString().Trim() != "0")
                            {
                                if (string.IsNullOrEmpty(drTemp["so_ct0"].ToString().Trim()))
                                {
                                    hasError = true;
                                    ExMessageBox.Show(3001, "Chưa vào số hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    // Focus vào cột số hóa đơn
                                    GoodsTabItem.Focus();
                                    GoodsGrid.ActiveCell = (GoodsGrid.Records[i] as DataRecord).Cells["so_ct0"];
                                    GoodsGrid.Focus();
                                    return;
                                }
                                if (string.IsNullOrEmpty(drTemp["ngay_ct0"].ToString().Trim()))
                                {
                                    hasError = true;
                                    ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn. Không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GoodsTabItem.Focus();
                                    GoodsGrid.ActiveCell = (GoodsGrid.Records[i] as DataRecord).Cells["ngay_ct0"];
                                    GoodsGrid.Focus();
                                    return;
                                }
                            }
                    }
                }

                //Cảnh báo nếu t_tt_nt = 0
                decimal itTtNt;
                itTtNt = 0;
                // If the total cannot be parsed, itTtNt stays 0, so a blank total also triggers
                // the confirmation.
                Decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out itTtNt);
                if (itTtNt == 0)
                {
                    // The prompt defaults to No. Answering No cancels the save, and Yes lets it go
                    // on with a zero total.
                    if (
                       ExMessageBox.Show(4454, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                         MessageBoxResult.No)
                    {
                        hasError = true;
                        return;
                    }
                }

                if (!hasError)
                {
                    // stt_rec0 được sinh theo thứ tự sp sau đó insert vào db.
                    DataRowView[] drCt = new DataView(SmVcLib4.StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>()
                        .Where(row => row["loai_hd"].ToString().Trim() != "0")
                        .OrderBy(row => row["stt_rec0"].ToString()).ToArray();

                    if (drCt.Length != 0)
                    {
                        for (int i = 0; i < drCt.Length; i++)
                        {
                            DataRowView dr = drCt[i];
                            dr["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i + 1);
                        }
                    }


                    // Kiểm tra Tk có là công nợ thì phải nhập mã ncc.
                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        // One stored procedure call per VAT row asks whether its tax account is a
                        // payables account. The first cell of the first result row is the answer,
                        // and if no row comes back the account is treated as "0".
                        for (int i = 0; i < SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
                        {
                            string _tk = SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[i]["tk_thue_no"].ToString().Trim();
                            string _ma_kh = SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[i]["ma_kh"].ToString().Trim();

                            string IsAccCompany = "0";// TK thuế có là TK CÔNG NỢ không ?

                            SqlCommand strData = new SqlCommand();
                            strData.CommandText = "EXEC [CheckValidTk_Cn] @tk";
                            strData.Parameters.Add("@tk", SqlDbType.Char, 16).Value = _tk;

                            var ds = Sql.ExcuteReader(strData);
                            if (ds.Tables.Count > 0)
                            {
                                if (ds.Tables[0].Rows.Count > 0) IsAccCompany = ds.Tables[0].Rows[0][0].ToString().Trim();

                                //Focus và cảnh báo tk_thue là CN, ma_kh rỗng
                                if (IsAccCompany.Equals("1") && string.IsNullOrEmpty(_ma_kh))
                                {
                                    ExMessageBox.Show(4559, "Tk thuế là tk công nợ nhưng chưa nhập mã ncc!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    tabItem3.Focus();
                                    VatGrid.ActiveCell = (VatGrid.Records[i] as DataRecord).Cells["ma_kh"];
                                    VatGrid.Focus();
                                    return;
                                }
                            }
                        }
                    }

                    // ToTable takes a snapshot of the debit lines in view order, and Select keeps
                    // those whose loai_hd is not 0. Only the count is used, to decide which tab to
                    // show.
                    DataRow[] drCtgtThue = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable().Select("loai_hd <> 0");

                    //chuyển tab nếu ds tab2 có dòng thỏa đk && chứng từ không có dòng thuế
                    if (TabInfo.SelectedIndex == 0 && drCtgtThue.Length != 0)
                        tabItem3.Focus();
                    else if (TabInfo.SelectedIndex == 1 && drCtgtThue.Length == 0)
                        GoodsTabItem.Focus();

                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        // iRow counts the VAT rows that have been validated so far and is used to
                        // index both the view and VatGrid.Records. A row removed as blank does not
                        // advance it.
                        int iRow = 0;
                        bool hasErrCheckInv = false;
                        string soInvLastRow = "";
                        string soSerialLastRow = "";
                        string ngayLastRow = "";
                        string maSoThueLastRow = "";


                        // Each VAT row's invoice number, serial, date and tax code are read here.
                        // They feed the duplicate invoice lookup and its message.
                        foreach (DataRowView drv in SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView)
                        {
                            //gán dir cho các bết biến
                            soInvLastRow = drv.Row["so_ct0"].ToString().Trim();
                            soSerialLastRow = drv.Row["so_seri0"].ToString().Trim();

                            // The invoice date is reduced to its short date text. Padding to 10
                            // characters and cutting at 10 keeps at most the first 10 characters:
                            // a short date of 8 characters is padded, cut, then trimmed back to
                            // its 8, while a longer text is truncated.
                            ngayLastRow = !string.IsNullOrEmpty(drv.Row["ngay_ct0"].ToString().Trim())
                                ? Convert.ToDateTime(drv.Row["ngay_ct0"].ToString().Trim()).Date.ToShortDateString()
                                    .PadRight(10).Substring(0, 10).Trim()
                                : "";

                            maSoThueLastRow = drv.Row["ma_so_thue"].ToString().Trim();
                            var maThueLastRow = drv["ma_thue"].ToString().Trim();

                            // A VAT row with no invoice number, no date and no tax code counts as
                            // blank. It is removed and the change accepted, and the row is skipped
                            // without counting toward iRow.
                            if (soInvLastRow == "" && ngayLastRow == "" && maThueLastRow == "")
                            {
                                SmVcLib4.StartUpTrans.DsTrans.Tables[2].Rows.Remove(drv.Row);
                                SmVcLib4.StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                continue;
                            }

                            //Kiểm tra CheckSum mã số thuế
                            if (!SmVcLib4.StartUpTrans.M_MST_CHECK.Equals("0"))
                            {
                                if (!SmLib4.SysFunc.CheckSumMaSoThue(drv.Row["ma_so_thue"].ToString().Trim()) &&
                                    !string.IsNullOrEmpty(drv.Row["ma_so_thue"].ToString().Trim()) && !hasErrMst)
                                {
                                    ExMessageBox.Show(305, "Mã số thuế không hợp lệ!", MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk);
                                    hasErrMst = true;
                                    if (SmVcLib4.StartUpTrans.M_MST_CHECK.Equals("2")) return;
                                }
                            }

                            //Kiểm tra Hóa đơn
                            if (SmVcLib4.StartUpTrans.M_CHK_HD_VAO != 0)
                            {
                                //so_ct pn, so_ct0 bảng ctgt, so_seri, ngay_ct0, ma_so_thue
                                if (StartUp.CheckExistHDVao(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                                    , soInvLastRow, soSerialLastRow, ngayLastRow, maSoThueLastRow) && !hasErrCheckInv)
                                {
                                    ExMessageBox.Show(310
                                        , string.Format("Hoá đơn số [{0}], ký hiệu [{1}], ngày [{2}], MST [{3}] đã tồn tại!", soInvLastRow, soSerialLastRow, ngayLastRow, maSoThueLastRow)
                                        , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    hasErrCheckInv = true;
                                    if (SmVcLib4.StartUpTrans.M_CHK_HD_VAO == 2) return;
                                }
                            }


                            //Kiểm tra số_ct0 tồn tại
                            decimal tThue;
                            tThue = 0;
                            // The foreign-currency tax amount is parsed for this row, and a blank
                            // or unparsable value counts as 0. It decides below whether a tax
                            // account is required.
                            Decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[iRow]["t_thue_nt"].ToString(), out tThue);
                            // A missing invoice number or date on a VAT row stops the save at once
                            // and puts the cursor on the cell that needs filling.
                            if (string.IsNullOrEmpty(drv["so_ct0"].ToString().Trim()))
                            {
                                ExMessageBox.Show(2999, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                hasError = true;
                                tabItem3.Focus();
                                VatGrid.ActiveCell = (VatGrid.Records[iRow] as DataRecord).Cells["so_ct0"];
                                VatGrid.Focus();
                                return;
                            }
                            //Kiểm tra ngay_ct0 tồn tại
                            if (string.IsNullOrEmpty(drv["ngay_ct0"].ToString().Trim()))
                            {
                                ExMessageBox.Show(3000, "Chưa vào ngày hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                hasError = true;
                                tabItem3.Focus();
                                VatGrid.ActiveCell = (VatGrid.Records[iRow] as DataRecord).Cells["ngay_ct0"];
                                VatGrid.Focus();
                                return;
                            }

                            //Kiểm tra tk_thue_no
                            if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[iRow]["tk_thue_no"].ToString().Trim()))
                            {
                                if (!string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[iRow]["so_ct0"].ToString().Trim()) &&
                                    tThue > 0)
                                {
                                    if (!hasError)
                                    {
                                        ExMessageBox.Show(315, "Chưa vào tk thuế, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        VatGrid.ActiveCell = (VatGrid.Records[iRow] as DataRecord).Cells["tk_thue_no"];
                                        VatGrid.Focus();
                                        VatGrid.ExecuteCommand(DataPresenterCommands.StartEditMode);
                                    }
                                }
                            }

                            //Kiểm tra ma_thue
                            if (string.IsNullOrEmpty((VatGrid.Records[iRow] as DataRecord).Cells["ma_thue"].Value.ToString().Trim()))
                            {
                                if (!hasError)
                                {
                                    ExMessageBox.Show(787, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    hasError = true;
                                    VatGrid.ActiveCell = (VatGrid.Records[iRow] as DataRecord).Cells["ma_thue"];
                                    VatGrid.Focus();
                                }
                            }

                            //Kiểm tra mã thuế không hợp lệ
                            if (!hasError && !string.IsNullOrEmpty((VatGrid.Records[iRow] as DataRecord).Cells["ma_thue"].Value.ToString().Trim()))
                            {
                                // A parameterised lookup in the tax rate catalogue. A null scalar
                                // means no row matched the code, and the save stops with the
                                // cursor on the cell.
                                SqlCommand strData = new SqlCommand("SELECT * FROM dbo.dmthue30 WHERE ma_thue = @ma_thue");
                                strData.Parameters.Add("@ma_thue", SqlDbType.NVarChar).Value =
                                    (VatGrid.Records[iRow] as DataRecord).Cells["ma_thue"].Value.ToString().Trim();
                                var ob = Sql.ExcuteScalar(strData);
                                if (ob == null)
                                {
                                    ExMessageBox.Show(784, "Mã thuế suất không hợp lệ!", MessageBoxButton.OK,
                                                           MessageBoxImage.Asterisk);
                                    hasError = true;
                                    VatGrid.Focus();
                                    VatGrid.ActiveCell = (VatGrid.Records[iRow] as DataRecord).Cells["ma_thue"];
                                    return;
                                }
                            }

                            iRow++;
                        }

                        //Check trạng thái        

                        if (!CheckVoucherOutofDate()) hasError = true;
                    }
                }
                }

                #region Tính lại tổng tiền hạch toán và thuế.
                if (!hasError)
                {

                    // The totals are recalculated only when the header's sua_tien flag is not "1".
                    // With "1", the amounts the user typed are kept as they are.
                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() != "1")
                    {
                        //----------------------------------------------------------- Tính lại tiền hach toán nếu ban đầu số tiền ghi nợ <> tiền hạch toán

                        #region ----Sửa tiền----
                        //Tinh lai tien
                        if (!hasError)
                        {
                            decimal iTienNt = 0;
                            decimal iThueNt = 0;
                            decimal iTienNt0 = 0;
                            decimal iThueNt0 = 0;
                            // The foreign totals come from the total boxes. The base totals stay 0
                            // for a base-currency voucher and are read from their boxes otherwise.
                            Decimal.TryParse(txtT_Tien_nt.nValue.ToString(), out iTienNt);
                            Decimal.TryParse(txtT_thue_nt.nValue.ToString(), out iThueNt);
                            //Neu ma_nt != m_ma_nt0
                            if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                            {
                                Decimal.TryParse(txtT_Tien_Nt0.nValue.ToString(), out iTienNt0);
                                Decimal.TryParse(txtT_thue_Nt0.nValue.ToString(), out iThueNt0);
                            }

                            switch (TabInfo.SelectedIndex)
                            {
                                // On the voucher info tab, each total is summed again over the
                                // invoice lines (loai_hd other than "0"), and null amounts are
                                // skipped by the sum. The form then refreshes its own tax and
                                // accounting totals.
                                case 0:
                                    //tab tt chứng từ
                                    var sTienNt0 =
                                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                            row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                                row => row.Field<decimal?>("tien_nt0"));
                                    if (sTienNt0 != null)
                                        decimal.TryParse(sTienNt0.ToString(), out iTienNt0);

                                    var sTienNt =
                                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                            row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                                row => row.Field<decimal?>("tien_nt"));
                                    if (sTienNt != null)
                                        decimal.TryParse(sTienNt.ToString(), out iTienNt);

                                    var sThueNt0 =
                                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                            row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                                row => row.Field<decimal?>("thue_nt0"));
                                    if (sThueNt0 != null)
                                        decimal.TryParse(sThueNt0.ToString(), out iThueNt0);

                                    var sThueNt =
                                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                            row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                                row => row.Field<decimal?>("thue_nt"));
                                    if (sThueNt != null)
                                        decimal.TryParse(sThueNt.ToString(), out iThueNt);

                                    UpdateTotalThue();
                                    UpdateTotalHT();
                                    break;

                                // On the invoice tab, VAT rows without a tax account are deleted.
                                // The changes are then accepted on all three tables, so the
                                // deletions are final in memory before the write.
                                case 1:
                                    //tab tt HT
                                    var dr = SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>()
                                                                                             .Where(row => row["tk_thue_no"].ToString().Trim().Equals(""))
                                                                                             .ToArray();
                                    foreach (DataRowView dp in dr)
                                    {
                                        dp.Delete();
                                    }
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                    break;
                            }
                        }

                        #endregion
                    }
                }
                #endregion



                if (!hasError)
                {
                    if (!IsSequenceSave)
                    {

                        //------------------------------------------------ Bien dem thay doi tien
                        decimal m_ty_gia = txtTy_gia.nValue;
                        // Base amounts are rebalanced only for a foreign-currency voucher that has
                        // lines, a nonzero exchange rate and the amount-edit option unchecked.
                        if (!CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim()) && GoodsGrid.Records.Count > 0 && m_ty_gia != 0 && !ChkSuaTien.IsChecked.Value)
                        {
                            // Lines with ck_tygia false and lines whose own rate equals the header
                            // rate are counted. A line can fall into both counts.
                            int countNonChange = SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(row => row.Field<bool?>("ck_tygia") == false).Count();
                            int countSameTyGia = SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(row => row.Field<decimal>("ty_gia") == m_ty_gia).Count();

                            // Rebalancing runs when the two counts together are fewer than the
                            // lines, meaning some line converts at another rate. With three lines,
                            // one flagged false and one at the header rate, 1 + 1 < 3, so the
                            // amounts are adjusted.
                            if (countSameTyGia + countNonChange < GoodsGrid.Records.Count)
                            {
                                decimal tien_nt;
                                tien_nt = 0;
                                var sumTienNT =
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                        row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                            row => row.Field<decimal?>("tien_nt0"));
                                if (sumTienNT != null)
                                    decimal.TryParse(sumTienNT.ToString(), out tien_nt);

                                // The base total is recomputed as the header rate times the summed
                                // invoice foreign amount, rounded to M_ROUND decimals. At a rate
                                // of 23000 and a sum of 10.5, this gives 241500.
                                decimal t_Tien = SmLib4.SysFunc.Round(m_ty_gia * tien_nt, Convert.ToInt32(SmVcLib4.StartUpTrans.M_ROUND)); //tien que doi sang VNĐ
                                txtT_Tien_Nt0.Value = t_Tien;

                                decimal t_tien_hh;
                                t_tien_hh = 0;
                                var sumTienHH =
                                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(
                                        row => row["loai_hd"].ToString().Trim() != "0").Sum(
                                            row => row.Field<decimal?>("tien"));
                                if (sumTienHH != null)
                                    decimal.TryParse(sumTienHH.ToString(), out t_tien_hh);


                                // The gap between the recomputed base total and the summed line
                                // base amounts is placed on one line, so the lines add up to the
                                // header.
                                for (int i = 0; i < GoodsGrid.Records.Count; i++)
                                {
                                    DataRecord itm = GoodsGrid.Records[i] as DataRecord;
                                    decimal tien_item;
                                    tien_item = 0;
                                    decimal tien_nt_item;
                                    tien_nt_item = 0;
                                    decimal thue_tt;
                                    thue_tt = 0;
                                    Decimal.TryParse(itm.Cells["tien"].Value.ToString(), out tien_item);
                                    Decimal.TryParse(itm.Cells["tien_nt"].Value.ToString(), out tien_nt_item);

                                    // A line with a base amount but no foreign amount was entered
                                    // directly in base currency, so it is left alone.
                                    if (tien_nt_item == 0 && tien_item != 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // The first eligible line with an invoice date takes the
                                        // whole gap. If t_Tien is 241500 and the lines sum to
                                        // 241499, that line's tien rises by 1, and its tt becomes
                                        // the new tien plus its tax.
                                        if (!string.IsNullOrEmpty(itm.Cells["ngay_ct0"].Value.ToString()))
                                        {
                                            tien_item += t_Tien - t_tien_hh;
                                            itm.Cells["tien"].Value = tien_item;
                                            Decimal.TryParse(itm.Cells["thue"].Value.ToString(), out thue_tt);

                                            itm.Cells["tt"].Value = tien_item + thue_tt;

                                            // The VAT row with the same invoice number is updated
                                            // with the adjusted amount and total, so the invoice
                                            // tab matches the changed goods line. Only the first
                                            // match is updated.
                                            for (int j = 0; j < VatGrid.Records.Count; j++)
                                            {
                                                DataRecord itmGt = VatGrid.Records[j] as DataRecord;
                                                if (itmGt.Cells["so_ct0"].Value.Equals(itm.Cells["so_ct0"].Value))
                                                {
                                                    itmGt.Cells["t_tien"].Value = tien_item;
                                                    itmGt.Cells["t_tt"].Value = tien_item + thue_tt;
                                                    break;
                                                }
                                            }
                                            // Stops after the first adjusted line, so the gap is
                                            // never applied twice.
                                            break;
                                        }
                                    }
                                }
                                decimal t_thue_nt;
                                t_thue_nt = 0;
                                // A DBNull tax box counts as 0. The base grand total is the base
                                // tax plus the recomputed base amount.
                                t_thue_nt = txtT_thue_Nt0.Value == DBNull.Value ? 0 : Convert.ToDecimal(txtT_thue_Nt0.nValue);
                                txtT_tt_Nt0.Value = t_thue_nt + t_Tien;

                            }
                        }

                        // An empty transaction code takes the default from the voucher type
                        // settings, and an empty unit code takes the M_MA_DVCS option.
                        if (String.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = SmVcLib4.StartUpTrans.DmctInfo["ma_gd"];
                        if (String.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                    }

                    // The reminder component validates its own input last. If it fails, the save
                    // ends quietly here, before anything is written.
                    if (!hasError && !comNhacviec.CheckValid()) return;

                    if (!IsSequenceSave)
                    {
                        // Totals are refreshed from whichever tab is showing, so the header
                        // reflects the grid the user last worked in.
                        if (TabInfo.SelectedIndex == 0)
                            UpdateTotalHT();
                        else
                            UpdateTotalThue();
                    }

                    // For a base-currency voucher the base grand total is set equal to the foreign
                    // one.
                    if (CurrencyCodeBox.Text.Trim().Equals(StartupBase.M_MA_NT0.Trim())) SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"];

                    // Clone copies only the schema. The header is written from this one-row copy,
                    // so the status change below does not touch the row bound to the form.
                    DataTable tbPhTemp = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Clone();

                    // The header's tax account is taken from the first VAT row whenever VAT rows
                    // exist.
                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                        SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no"] =
                            SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_thue_no"];

                    tbPhTemp.Rows.Add(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                    if (!IsSequenceSave)
                    {
                        // A normal save writes status 0 in the copy. A sequence save keeps the
                        // status the row already has.
                        tbPhTemp.Rows[0]["status"] = 0;
                    }

                    // Writes the header to the table named by m_phdbf, keyed on stt_rec. A false
                    // result shows a message and ends the save, and the detail tables are then not
                    // written.
                    if (!SmVcLib4.DataProvider.UpdateDataTable(SmVcLib4.StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tbPhTemp, "stt_rec;row_id"))
                    {
                        ExMessageBox.Show(405, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }


                    DataTable tbCtTemp = SmVcLib4.StartUpTrans.DsTrans.Tables[1].Clone();
                    DataTable tbCtgtTemp = SmVcLib4.StartUpTrans.DsTrans.Tables[2].Clone();

                    // Each debit line is stamped with the header date, number and voucher type on
                    // a normal save, then copied into the write table.
                    foreach (DataRowView drv in SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            drv["ngay_ct"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            drv["so_ct"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            drv["ma_ct"] = StartupBase.Ma_ct;
                        }

                        tbCtTemp.Rows.Add(drv.Row.ItemArray);
                    }

                    // Each VAT row takes the header's currency, rates, transaction code and number
                    // on a normal save, then is copied out.
                    foreach (DataRowView drGt in SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView)
                    {
                        if (!IsSequenceSave)
                        {
                            drGt["ma_nt"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                            drGt["ty_gia"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"];
                            drGt["ty_giaf"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                            drGt["ma_gd"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"];
                            drGt["so_ct"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                        }

                        tbCtgtTemp.Rows.Add(drGt.Row.ItemArray);
                    }





                    // The detail and VAT tables are written in that order, both under the header's
                    // stt_rec. If the VAT write fails, the header and detail writes already made
                    // stay in place, since nothing in this method reverses them.
                    if (!SmVcLib4.DataProvider.UpdateCtTable(SmVcLib4.StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tbCtTemp, SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(400, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (!SmVcLib4.DataProvider.UpdateCtTable(SmVcLib4.StartUpTrans.DmctInfo["m_ctgtdbf"].ToString(), tbCtgtTemp, SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(405, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                #region --------------------------------------------------------------------------------------- CheckData
                if (!IsSequenceSave)
                {
                    if (hasError == false)
                    {
                        // The server-side check runs after the writes above and reports problems
                        // as rows of an error code plus a grid row index. An error found here
                        // blocks the finishing steps below, but the data already written stays.
                        dsCheckData = StartUp.CheckData();

                        if (dsCheckData.Tables.Count > 0)
                        {
                            //GroupError type PH, CT, GT
                            foreach (DataRowView rowV in dsCheckData.Tables[0].DefaultView)
                            {
                                // Only the first reported error is shown, because once hasError is
                                // set the loop ends on the next pass.
                                if (hasError)
                                {
                                    break;
                                }


                                string errorID = rowV[0].ToString();
                                switch (errorID)
                                {
                                    #region ---------- danh sách thông báo lỗi ErrGroup PH
                                    // For a duplicate voucher number, M_trung_so set to "1" asks
                                    // the user and defaults to No. Set to "2" it refuses. Any
                                    // other value accepts the duplicate without a message.
                                    case "PH01"://Kiem tra so chung tu trung
                                        if (SmVcLib4.StartUpTrans.M_trung_so.Equals("1"))
                                        {
                                            if (ExMessageBox.Show(410, "Có chứng từ trùng số. Số cuối cùng là: [" + LandeVia.Soct.GetLastSoct(txtMa_qs.Text) + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                            {
                                                txtSo_ct.SelectAll();
                                                txtSo_ct.Focus();
                                                hasError = true;
                                            }

                                        }
                                        else if (SmVcLib4.StartUpTrans.M_trung_so.Equals("2"))
                                        {
                                            ExMessageBox.Show(415, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            txtSo_ct.SelectAll();
                                            txtSo_ct.Focus();
                                            hasError = true;
                                        }
                                        break;

                                    // Header account errors put the cursor on the credit account
                                    // box.
                                    case "PH02"://check tk_i là tk tổng hợp
                                        ExMessageBox.Show(420, "Tk có là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        txtMa_nx.IsFocus = true;

                                        break;
                                    case "PH03": //check tk_i có existed trong dmtk
                                        ExMessageBox.Show(1420, "Tk có không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        txtMa_nx.IsFocus = true;
                                        break;

                                    #endregion
                                    #region ---------- danh sách thông báo lỗi ErrGroup CT

                                    //check tk_i là tk tổng hợp
                                    case "CT01":
                                        // The second column of the error row is the zero-based
                                        // debit line index, used to place the cursor on the
                                        // account cell after the tab switch.
                                        int iRow = Convert.ToInt32(rowV[1]);
                                        ExMessageBox.Show(425, "Tk nợ là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        GoodsTabItem.Focus();
                                        // The cell is focused at Background priority so the grid
                                        // is shown and laid out first. Otherwise setting
                                        // ActiveCell can be undone by the pending tab change.
                                        GoodsGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                            , new Action(() =>
                                            {
                                                GoodsGrid.Focus();
                                                GoodsGrid.ActiveCell = (GoodsGrid.Records[iRow] as DataRecord).Cells["tk_vt"];
                                                GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode); //active Cell
                                            }));
                                        break;


                                    //check tk_thue là tk tổng hợp
                                    case "CT02":
                                        int ix = Convert.ToInt32(rowV[1]);
                                        ExMessageBox.Show(430, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        GoodsTabItem.Focus();
                                        GoodsGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                            , new Action(() =>
                                            {
                                                GoodsGrid.Focus();
                                                GoodsGrid.ActiveCell = (GoodsGrid.Records[ix] as DataRecord).Cells["tk_thue_i"];
                                                GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode); //active Cell
                                            }));
                                        break;


                                    //check tk_i có existed trong dmtk
                                    case "CT03":
                                        int iy = Convert.ToInt32(rowV[1]);
                                        ExMessageBox.Show(1425, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        GoodsTabItem.Focus();
                                        //Focus to cell
                                        GoodsGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                            , new Action(() =>
                                            {
                                                GoodsGrid.Focus();
                                                GoodsGrid.ActiveCell = (GoodsGrid.Records[iy] as DataRecord).Cells["tk_vt"];
                                                GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode); //active Cell
                                            }));
                                        break;

                                    //check tk_thue có existed trong dmtk
                                    case "CT04":
                                        int iz = Convert.ToInt32(rowV[1]);
                                        ExMessageBox.Show(1430, "Tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        hasError = true;
                                        GoodsTabItem.Focus();
                                        //Focus to cell
                                        GoodsGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                            , new Action(() =>
                                            {
                                                GoodsGrid.Focus();
                                                GoodsGrid.ActiveCell = (GoodsGrid.Records[iz] as DataRecord).Cells["tk_thue_i"];
                                                GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode); //active Cell
                                            }));
                                        break;


                                    #endregion


                                    #region -------------danh sách thông báo lỗi ErrGroup tk thuế

                                    //check tk_thue là tk tổng hợp
                                    case "GT01":
                                        {
                                            // The VAT account errors use the returned index
                                            // straight into VatGrid, with no deferred focus and no
                                            // tab switch.
                                            int iRow1 = Convert.ToInt32(rowV[1]);
                                            ExMessageBox.Show(435, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            hasError = true;
                                            VatGrid.ActiveCell = (VatGrid.Records[iRow1] as DataRecord).Cells["tk_thue_no"];
                                            VatGrid.Focus();
                                            break;
                                        }
                                    //check tk_thue có existed trong dmtk
                                    case "GT02":
                                        {
                                            int iRow2= Convert.ToInt32(rowV[1]);
                                            ExMessageBox.Show(435, "Tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            hasError = true;
                                            VatGrid.ActiveCell = (VatGrid.Records[iRow2] as DataRecord).Cells["tk_thue_no"];
                                            VatGrid.Focus();
                                            break;
                                        }

                                        //check kh_mau_hd có existed trong dmtt17
                                    case "GT03":
                                        {
                                           int iRow3 = Convert.ToInt32(rowV[1]);
                                            ExMessageBox.Show(489, "Mẫu hđ không có trong danh mục, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            hasError = true;
                                            VatGrid.ActiveCell = (VatGrid.Records[iRow3] as DataRecord).Cells["kh_mau_hd"];
                                            VatGrid.Focus();
                                            break;
                                        }

                                    #endregion
                                }
                                // Each error row is removed from the check result once it has been
                                // handled, so the result holds only the rows not yet shown.
                                dsCheckData.Tables[0].Rows.Remove(rowV.Row);

                            }
                        }
                    }
                }
                #endregion
                if (hasError == false)
                {
                    // This runs only after every check passed. It records the document number with
                    // its book and date, then saves the reminders, using stt_rec read from the
                    // first debit line.
                    LandeVia.Soct.Save(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString(), DalnoLio.StartupBase.Ma_ct,
                                      txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);

                    comNhacviec.Save(SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString(), DalnoLio.StartupBase.Ma_ct);

                    UpdateViaNhacViec2 upNV2 = new UpdateViaNhacViec2();
                    upNV2._stt_rec1 = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                    // Reminder follow-up runs on a separate thread that is not waited on, so the
                    // form moves on while it works.
                    ThreadStart upViaNvDelegate = new ThreadStart(upNV2.UpdateNhacViec12);
                    Thread t = new Thread(upViaNvDelegate);
                    t.Start();

                    // The save is logged under the current action, before that action is set to
                    // View below.
                    WritePhLog(currActionTask, "V_Nhan");

                    if (!IsSequenceSave)
                    {
                        //save trạng thái, reload lại

                        int iRowOld = GetiRow(SmVcLib4.StartUpTrans.DsTrans.Tables[0], SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                        // The row is moved by cloning its values and inserting the clone. If the
                        // old row lies before the target, the clone goes one slot further on,
                        // because removing the old row then shifts it back. Either way the clone
                        // ends at iRowOld.
                        if (iRow != iRowOld)
                        {
                            //Tạo 1 dòng mới
                            DataRow drOld = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                            DataRow row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].NewRow();
                            row.ItemArray = drOld.ItemArray;//clone a row

                            if (iRow > iRowOld)
                                SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iRowOld);
                            else
                                SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iRowOld + 1);

                            // Changes are accepted both before and after the removal, so the row
                            // move is not treated as pending inserts or deletes.
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Remove(drOld);
                            SmVcLib4.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                            iRow = iRowOld;

                        }
                        //Set view
                        IsInEditMode.Value = false;

                        SmVcLib4.FormTrans.currActionTask = SmDefine.ActionTask.View;
                        //thêm phát sinh
                        if (StartUp.DsImpInv.Tables.Count > 0 && StartUp.DsImpInv.Tables[0].Rows.Count > 0)
                        {
                            NotifyReload();
                            StartUp.DsImpInv.Clear();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the save at the point where it happened and is only logged,
                // so writes made before that point are not undone here.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }


        }

    }
}
