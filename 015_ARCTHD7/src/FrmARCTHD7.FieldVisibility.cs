/*
 * Shows or hides parts of a voucher entry form and checks required detail fields by goods type.
 * Free-field text boxes are collapsed according to StartUpTrans.DmctInfo and get their captions
 * from the dbo.dmctct table. Grid columns are shown or hidden by the distinct ma_loai values of
 * the detail rows and by whether the header currency equals StartUpTrans.M_ma_nt0. Header values
 * are read from the first row of StartUpTrans.DsTrans.Tables[0].DefaultView and detail values from
 * Tables[1]. Focus and key handlers on the customer code, address and the two date boxes copy
 * customer data into that header row and keep the address box and invoice date in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using LorlaNor;
using SmVoucherLib;
using SmErrorLib;
using SmDefine;
using ArapLib;

using JalroTra;
using Microsoft.Win32;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using System.Net.Mail;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace ARCTHD7
{
    /// <summary>
    /// Interaction logic for FrmARCTHD7.xaml
    /// </summary>
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>
        /// Collapses each free-field text box whose setting is not "1", gives its grid row zero
        /// height, then shrinks the enclosing row of the grandparent grid by 25 for every hidden
        /// box.
        /// </summary>
        private void handleFreeFieldVisibility()
        {
            // All six boxes are expected to share this parent grid, because the collapsed rows are
            // looked up in its RowDefinitions.
            Grid grdParent = txtgc_td4.Parent as Grid;
            if (grdParent == null) return;
            // Maps each DmctInfo key to the name of the text box it controls.
            Dictionary<string, string> txtNames = new Dictionary<string, string>()
                { {"m_gc_td4","txtgc_td4"},
                    {"m_gc_td5","txtgc_td5"},
                    {"m_gc_td6","txtgc_td6"},
                    {"m_gc_td7","txtgc_td7"},
                    {"m_gc_td8","txtgc_td8"},
                    {"m_gc_td9","txtgc_td9"}
                };
            int subtractHeightValue = 0;
            UIElement txtTextBox;
            foreach (KeyValuePair<string, string> txtName in txtNames)
            {
                // Any value other than "1" after trimming hides the box, including "0" and an
                // empty string.
                if (StartUpTrans.DmctInfo[txtName.Key].ToString().Trim() != "1")
                {
                    txtTextBox = FindName(txtName.Value) as UIElement;
                    // Zeroing the row height removes the gap as well as the box, because the row
                    // would otherwise keep its space after the box is collapsed.
                    grdParent.RowDefinitions[Grid.GetRow(txtTextBox)].Height = new GridLength(0);
                    txtTextBox.Visibility = Visibility.Collapsed;

                    // Example: if m_gc_td5 and m_gc_td8 are both not "1", the total is 50, and a
                    // fixed grandparent row of 200 becomes 150.
                    subtractHeightValue += 25;
                }
            }

            Grid grdGrandParent = grdParent.Parent as Grid;
            if (grdGrandParent == null) return;
            // Star-sized rows are skipped and a grid with no row definitions is left alone; only a
            // fixed or auto row height is reduced.
            if (grdGrandParent.RowDefinitions.Count != 0 && !grdGrandParent.RowDefinitions[Grid.GetRow(grdParent)].Height.IsStar)
                grdGrandParent.RowDefinitions[Grid.GetRow(grdParent)].Height = new GridLength(grdGrandParent.RowDefinitions[Grid.GetRow(grdParent)].Height.Value - subtractHeightValue);
        }

        /// <summary>
        /// Reruns the goods-type column rules whenever the observed collection changes.
        /// </summary>
        private void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            handleFieldsByGoodsTypeTT70();
        }

        /// <summary>
        /// Shows frame and engine number columns for goods type "51", the transport plate column
        /// for "52", and the four sender columns for "53". Each group is hidden when its code is
        /// absent from the current detail rows.
        /// </summary>
        public void handleFieldsByGoodsTypeTT70()
        {
            // Takes the distinct trimmed ma_loai values of the rows in the detail view. Example:
            // rows with "51", "51 " and "53" give {"51", "53"}.
            string[] arrayMaLoai = (from x in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<System.Data.DataRowView>()
                                    group x by x["ma_loai"].ToString().Trim() into x
                                    select x.Key).ToArray();

            // When the detail view has no rows, the column visibility is left as it was.
            if (arrayMaLoai.Length > 0)
            {
                // With {"51", "53"}, so_khung and so_may become visible, bien_kiem_soat_ptvc is
                // collapsed and the sender columns are visible.
                GrdCt.FieldLayouts[0].Fields["so_khung"].Visibility =
                    GrdCt.FieldLayouts[0].Fields["so_may"].Visibility =
                             (from s in arrayMaLoai where s == "51" select s).Any() ? Visibility.Visible : Visibility.Collapsed;

                GrdCt.FieldLayouts[0].Fields["bien_kiem_soat_ptvc"].Visibility =
                             (from s in arrayMaLoai where s == "52" select s).Any() ? Visibility.Visible : Visibility.Collapsed;

                Field fieldTen_nguoi_gui_hang = GrdCt.FieldLayouts[0].Fields["ten_nguoi_gui_hang"];
                Field fieldDc_nguoi_gui_hang = GrdCt.FieldLayouts[0].Fields["dc_nguoi_gui_hang"];
                Field fieldMst_nguoi_gui_hang = GrdCt.FieldLayouts[0].Fields["mst_nguoi_gui_hang"];
                // The chained assignment gives all four sender columns the same visibility.
                fieldMst_nguoi_gui_hang.Visibility =
                        fieldDc_nguoi_gui_hang.Visibility =
                        fieldTen_nguoi_gui_hang.Visibility =
                        GrdCt.FieldLayouts[0].Fields["sodd_nguoi_gui_hang"].Visibility =
                    (from s in arrayMaLoai where s == "53" select s).Any() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns false at the first detail record that lacks a field required for its goods type.
        /// It shows that field's message, selects the first tab and puts the grid into edit mode.
        /// Returns true when every record passes.
        /// </summary>
        private bool checkSpecialGoodsInfo()
        {
            DataRowView dataItem;
            string maLoai;
            // Records are checked in grid order, so only the first failure is reported.
            foreach (Record rec in GrdCt.Records)
            {
                // Each record is read through its underlying DataRowView, so the values come from
                // the bound data rather than from the cells on screen.
                dataItem = (rec as DataRecord).DataItem as DataRowView;
                maLoai = dataItem["ma_loai"].ToString().Trim();
                // Goods types other than "51", "52" and "53" have no required fields here and
                // always pass.
                switch (maLoai)
                {
                    case "51":
                        // Frame number is checked before engine number, so a row missing both
                        // reports the frame number only.
                        if (String.IsNullOrEmpty(dataItem["so_khung"].ToString().Trim()))
                        {
                            ExMessageBox.Show(75, "Chưa vào số khung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            // Edit mode is requested through the dispatcher at Render priority, so
                            // it runs after the message box closes and the tab switch has been
                            // queued.
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        else if (String.IsNullOrEmpty(dataItem["so_may"].ToString().Trim()))
                        {
                            ExMessageBox.Show(125, "Chưa vào số máy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        break;
                    case "52":
                        if (String.IsNullOrEmpty(dataItem["bien_kiem_soat_ptvc"].ToString().Trim()))
                        {
                            ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        break;
                    // Sender name, address, tax code and identification number are checked in that
                    // order.
                    case "53":
                        if (String.IsNullOrEmpty(dataItem["ten_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        else if (String.IsNullOrEmpty(dataItem["dc_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        else if (String.IsNullOrEmpty(dataItem["mst_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        else if (String.IsNullOrEmpty(dataItem["sodd_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => GrdCt.SwitchToEditMode()));
                            return false;
                        }
                        break;
                }
            }
            // Reached only when no record failed its check, which includes a grid with no records.
            return true;
        }

        /// <summary>
        /// Gives keyboard focus to the toolbar's btnNew button. Any exception, such as the button
        /// not being found, is passed to ErrorLog.CatchMessage instead of being thrown.
        /// </summary>
        public void ExSetFocusToolBar()
        {
            try
            {
                Action setFocusAction;
                ToolBarButton btnMoi = Toolbar.FindName("btnNew") as ToolBarButton;
                setFocusAction = () => btnMoi.Focus();
                // Focusing at Background priority lets the dispatcher finish higher-priority
                // layout and input work first.
                btnMoi.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, setFocusAction);
            }
            catch (Exception resume)
            {
                ErrorLog.CatchMessage(resume);
            }
        }


        /// <summary>
        /// Reapplies the currency-based column rules whenever the header view changes, using the
        /// ma_nt of its first row.
        /// </summary>
        void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Applies the currency rules first and then copies the sua_tien check box state.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
        }
        /// <summary>
        /// When ma_nt equals the base currency M_ma_nt0, the ck, gia2 and tien2 columns are hidden
        /// and their maximum cell width is set to 0. Otherwise they are shown again and their
        /// maximum width is reset from each field's Width. Tax columns, captions and tab headers
        /// are refreshed afterwards.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            // The comparison uses the untrimmed argument, so padding on ma_nt makes it count as a
            // foreign currency.
            if (ma_nt == StartUpTrans.M_ma_nt0)
            {
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
                // Hidden keeps a column's layout slot, so capping the maximum width at 0 also
                // shrinks the space it takes.
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GrdCt.FieldLayouts[0].Fields["ck"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;
                GrdCt.FieldLayouts[0].Fields["ck"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["ck"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
            }
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // True only when the header currency exactly equals M_ma_nt0.
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            // When M_MUTI_TAX_HDDT is "1", only the thue column follows the currency rule. Any
            // other value collapses the tax columns of both GrdCt and GrdHd, whatever the
            // currency.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                if (ma_nt == StartUpTrans.M_ma_nt0)
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value; ;
                    GrdCt.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                }
            }
            else
            {
                StartUp.CollapseFields(GrdCt, "ma_thue_i", "thue_suati", "thue_nt", "thue", "tk_thue_i");
                StartUp.CollapseFields(GrdHd, "ma_thue_i_dc", "thue_suati_dc", "thue_dc");
            }

            // Captions, tab header indexes and free-field captions are refreshed after the column
            // changes.
            ChangeLanguage();
            UpdateTabHeaderIndex(TabInfo);
            ChangeLanguageFreeField();
        }

        /// <summary>
        /// Loads the captions of the six free fields for the current voucher type and writes them,
        /// each followed by a colon, into the text boxes' Tag. A caption that starts with "m_"
        /// gives an empty Tag.
        /// </summary>
        public void ChangeLanguageFreeField()
        {
            Action action;
            SqlCommand cmd = new SqlCommand();
            // ORDER BY ma_dm keeps rows 0 to 5 in the order m_gc_td4 to m_gc_td9, which matches
            // the text boxes they are assigned to.
            cmd.CommandText = "SELECT ma_dm, rtrim(caption) as caption, rtrim(caption2) caption2 \r\n" +
                                        "FROM dbo.dmctct \r\n" +
                                        "WHERE ma_ct = @ma_ct AND ma_dm IN ('m_gc_td4', 'm_gc_td5', 'm_gc_td6', \r\n" +
                                        "                                   'm_gc_td7', 'm_gc_td8', 'm_gc_td9') \r\n" +
                                        "ORDER BY ma_dm";
            // A null voucher type is sent as DBNull so the parameter still has a value.
            cmd.Parameters.AddWithValue("@ma_ct", (object)StartUpTrans.Ma_ct ?? DBNull.Value);
            var ds = Sql.ExcuteReader(cmd);

            // The query runs at once, and only the assignments to the text boxes are queued on the
            // dispatcher.
            action = () =>
            {
                // No matching rows leaves every Tag unchanged.
                if (ds.Tables[0].Rows.Count == 0) return;

                // The language code "84" selects the caption column, and any other code selects
                // caption2.
                if (StartUp.MaNgonngu == "84")
                {
                    // Example: caption "Note" gives Tag "Note:", while caption "m_gc_td4" gives an
                    // empty Tag.
                    txtgc_td4.Tag = (ds.Tables[0].Rows[0]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[0]["caption"].ToString() + ":";
                    txtgc_td5.Tag = (ds.Tables[0].Rows[1]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[1]["caption"].ToString() + ":";
                    txtgc_td6.Tag = (ds.Tables[0].Rows[2]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[2]["caption"].ToString() + ":";
                    txtgc_td7.Tag = (ds.Tables[0].Rows[3]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[3]["caption"].ToString() + ":";
                    txtgc_td8.Tag = (ds.Tables[0].Rows[4]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[4]["caption"].ToString() + ":";
                    txtgc_td9.Tag = (ds.Tables[0].Rows[5]["caption"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[5]["caption"].ToString() + ":";
                }
                else
                {
                    txtgc_td4.Tag = (ds.Tables[0].Rows[0]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[0]["caption2"].ToString() + ":";
                    txtgc_td5.Tag = (ds.Tables[0].Rows[1]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[1]["caption2"].ToString() + ":";
                    txtgc_td6.Tag = (ds.Tables[0].Rows[2]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[2]["caption2"].ToString() + ":";
                    txtgc_td7.Tag = (ds.Tables[0].Rows[3]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[3]["caption2"].ToString() + ":";
                    txtgc_td8.Tag = (ds.Tables[0].Rows[4]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[4]["caption2"].ToString() + ":";
                    txtgc_td9.Tag = (ds.Tables[0].Rows[5]["caption2"].ToString().StartsWith("m_")) ? "" : ds.Tables[0].Rows[5]["caption2"].ToString() + ":";
                }
            };
            // Background priority delays the Tag changes until more urgent UI work has run.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, action);
        }

        /// <summary>
        /// Mirrors the current state of the Chksua_tien check box into IsCheckedSua_tien.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        /// <summary>
        /// Parses obj's string form as a decimal, and when obj is null it parses the text of
        /// defaultvalue instead.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue = 0)
        {
            decimal value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }

        /// <summary>
        /// Loads the customer balance into txtSoDuKH from the header's ma_kh and ma_nx, so it must
        /// run after both have been set.
        /// </summary>
        private void LoadDataDu13()
        {
            txtSoDuKH.Value = ArFuncLib.GetSdkh13(StartUp.SysObj,
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(),
               StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString());
        }
        #region *** LostFocus Events
        /// <summary>
        /// When the customer code has changed in edit mode, copies the selected customer's data
        /// into the header row between BeginEdit and EndEdit. This includes names, tax and identity
        /// fields, delivery name and address, account, payment term, discount code, bank account
        /// and payment method.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {

            if (txtMa_kh.IsDataChanged)
            {
                if (IsInEditMode.Value)
                {
                    DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    DataRow ma_kh_Rows = txtMa_kh.RowResult;
                    // Nothing is copied without a selected customer row and non-blank code text,
                    // and BeginEdit has not yet been called at that point.
                    if (ma_kh_Rows == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;

                    r.BeginEdit();

                    if (txtMa_kh.IsDataChanged)
                    {
                        r["loai_kh"] = ma_kh_Rows["loai_kh"].ToString().Trim();
                        r["isrecieve_mail"] = 0;
                        r["ten_kh_thue"] = ma_kh_Rows["ten_kh"].ToString().Trim();

                        r["ten_kh"] = ma_kh_Rows["ten_kh"].ToString().Trim();
                        r["ten_kh"] = ma_kh_Rows["ten_kh"].ToString().Trim();
                        r["ten_kh2"] = ma_kh_Rows["ten_kh2"].ToString().Trim();

                        // Callers that pass null event args skip the tax code, ID card, passport
                        // and ma_dv_mua fields.
                        if (e != null)
                        {
                            r["ma_so_thue"] = ma_kh_Rows["ma_so_thue"].ToString().Trim();
                            if (e != null && txtMa_kh.RowResult != null)
                            {
                                r["so_cmnd"] = txtMa_kh.RowResult["so_cmnd"];
                                r["so_hc"] = txtMa_kh.RowResult["so_hc"];
                                r["ma_dv_mua"] = txtMa_kh.RowResult["ma_dv_mua"];
                            }
                        }

                        // With M_ong_ba "0" the contact name is always replaced by doi_tac. With
                        // any other value it is filled only when empty.
                        if (StartUpTrans.M_ong_ba == "0")
                            txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                        else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                            txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();

                        // The contact name stays editable when M_ong_ba is "1" or the customer has
                        // no doi_tac.
                        CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || String.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim());

                        // A blank customer account leaves the existing ma_nx unchanged.
                        if (ma_kh_Rows["tk"].ToString().Trim() != "")
                            r["ma_nx"] = ma_kh_Rows["tk"].ToString().Trim();

                        r["ten_kh_dc"] = ma_kh_Rows["ten_kh"].ToString().Trim();
                        r["dia_chi_dc"] = ma_kh_Rows["dia_chi"].ToString().Trim();
                        r["ma_so_thue_dc"] = ma_kh_Rows["ma_so_thue"].ToString().Trim();

                        // The due-date handler runs with null arguments, and LoadDataDu13 runs
                        // after ma_nx is set, so the balance uses the new account.
                        txtHan_ck_PreviewLostFocus(null, null);
                        LoadDataDu13();
                    }

                    txtma_thck.Text = ma_kh_Rows["ma_thck"].ToString().Trim();

                    // The customer's payment term is copied only when the current term parses to
                    // 0, so a term already entered is kept.
                    if (ParseInt(r["han_tt"].ToString(), 0) == 0)
                        r["han_tt"] = ParseInt(ma_kh_Rows["han_tt"], 0);

                    // A customer with an address fills the address and makes the address box skip
                    // focus. With no address, the box is cleared when the code changed and stays
                    // focusable.
                    if (!string.IsNullOrEmpty(ma_kh_Rows["dia_chi"].ToString().Trim()))
                    {
                        r["dia_chi"] = ma_kh_Rows["dia_chi"].ToString().Trim();
                        txtDiaChiFocusable = false;
                    }
                    else
                    {
                        if (txtMa_kh.IsDataChanged)
                        {
                            r["dia_chi"] = "";
                        }

                        txtDiaChiFocusable = true;
                    }

                    r["tk_nh"] = ma_kh_Rows["tk_nh"].ToString().Trim();
                    // sd_hddt_yn is set only when adding a voucher, when M_SD_HDDT is "1" and the
                    // code changed.
                    if (currActionTask == ActionTask.Add)
                        if (StartUp.M_SD_HDDT.Equals("1"))
                            if (txtMa_kh.IsDataChanged)
                                r["sd_hddt_yn"] = LorlaNor.SysFunc.suDungHDDT(r["ma_kh"].ToString());
                    if (!string.IsNullOrEmpty(txtma_thck.Text.Trim()))
                         txtma_thck.Text = ma_kh_Rows["ma_thck"].ToString().Trim();
                    txtma_thck.SearchInit();

                    // After the discount code search, ht_tt is filled from it only when the header
                    // has no payment method yet.
                    if (txtma_thck.RowResult != null && string.IsNullOrEmpty(r["ht_tt"].ToString().Trim()))
                    {
                        r["ht_tt"] = txtma_thck.RowResult["ht_tt"].ToString().Trim();
                    }
                    // Ends the edit begun above so the header row changes are committed together.
                    r.EndEdit();
                }
            }
        }
        #endregion


        /// <summary>
        /// Decides before focus leaves the customer code whether the address box can take focus, so
        /// Tab or Return navigation already sees the new IsTabStop value.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Acts only for Tab or Return pressed in txtMa_kh while the form is in edit mode, and
            // only when a customer row is selected.
            if (e.Source == txtMa_kh && IsEditMode &&
                (e.Key == Key.Tab || e.Key == Key.Return))
            {
                DataRow dr = (e.Source as AutoCompleteTextBox).RowResult;
                if (dr != null)
                {
                    if (string.IsNullOrEmpty(dr["dia_chi"].ToString().Trim()))
                    {
                        if (txtMa_kh.IsDataChanged)
                        {
                            txtDia_chi.Clear();
                        }
                        txtDiaChiFocusable = true;
                    }
                    else
                        txtDiaChiFocusable = false;
                    // The tab stop, the bound IsDiaChiFocusable flag and the txtDiaChiFocusable
                    // field are all set to the same value.
                    txtDia_chi.IsTabStop = IsDiaChiFocusable.Value = txtDiaChiFocusable;
                }
            }
            // The base handler always runs, so the key still reaches normal processing.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// When the address box is not focusable, it passes focus on as soon as it receives it.
        /// </summary>
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            // The key state decides what is passed to WinAPISenkey.SenKey: Shift with Tab while
            // Shift+Tab is held, otherwise a plain Tab.
            if (!txtDiaChiFocusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    WinAPISenkey.SenKey(ModifierKeys.Shift, Key.Tab);
                else
                    WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        /// <summary>
        /// Fills an empty voucher date with the current date and time. In Add, Edit or Copy mode it
        /// then copies that date into the invoice date.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct.Value == System.DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            // LostFocus also bubbles up from inner elements, so the date logic runs only once
            // focus has left the whole control.
            if (!txtNgay_ct.IsFocusWithin)
            {
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Edit
                    || currActionTask == ActionTask.Copy)
                {
                    // The date is copied when M_Ngay_lct is "0" or the invoice date is still the
                    // default DateTime, and only while the voucher date itself is set. Only the
                    // date part is copied, without the time.
                    if ((StartUp.M_Ngay_lct.Equals("0") || txtNgay_lhd.dValue == new DateTime()) &&
                        txtNgay_ct.dValue != new DateTime())
                    {
                        txtNgay_lhd.Value = txtNgay_ct.dValue.Date;
                    }
                }
            }
        }
        
        /// <summary>
        /// Fills an empty invoice date from the voucher date and, in edit mode, shows a message
        /// when the two differ.
        /// </summary>
        private void txtNgay_lhd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_lhd.Value == System.DBNull.Value) txtNgay_lhd.Value = txtNgay_ct.Value;
            if (!txtNgay_lhd.IsFocusWithin)
            {
                if (IsInEditMode.Value)
                {
                    // The two values are compared by their string forms, so different times on the
                    // same day also count as different.
                    if (txtNgay_ct.Value.ToString() != txtNgay_lhd.Value.ToString())
                    {
                        ExMessageBox.Show(225, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);                        
                    }
                }
            }
        }

    }
}
