/*
 * Shows a voucher whose data lives in StartUpTrans.DsTrans, one record at a time. The shared index
 * iRow picks a row of table 0, and that row's stt_rec is used as the row filter on tables 0, 1 and
 * 2. FormTrans_Loaded sets iRow, looks up the form's binding objects and adapts the layout to the
 * language and system options. It then calls LoadData, which binds the filtered views to the
 * panels and grids. The V_ methods move iRow, reapply the same three filters, refresh the currency
 * flag and clear lblSo_ct_pb when the record changes.
 */
using SmVoucherLib;
using System;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SmReport;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

namespace Poctpn3
{
    public partial class FrmPoctpn3 : SmVoucherLib.FormTrans
    {
        #region Private

        #region Form Event
        /// <summary>
        /// FormTrans_Loaded
        /// </summary>
        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            // Every step runs inside one try block, so the first exception logs through
            // CatchMessage and skips every later step.
            try
            {
                // The form opens in View mode, so no record is being edited when it is first
                // shown.
                FormTrans.currActionTask = SmDefine.ActionTask.View;
								// With more than one row, the form starts on the last row. For
								// example, 4 rows give iRow = 3. One row or none gives 0. LoadData
								// reads iRow, so it must be set before that call.
								if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1) iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
								else iRow = 0;
                // FindResource throws when a key is missing, and the catch block then logs the
                // error. All eleven lookups must succeed before any layout work runs.
                IsInEditMode = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("IsInEditMode");
                Voucher_Ma_nt0 = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("Voucher_Ma_nt0");
                IsCheckedSua_tien = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_tien");
                Sd2Dvt = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("sd2dvt");
                Voucher_Lan0 = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("Voucher_Lan0");
                Ma_GD_Value = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("Ma_GD_Value");
                istrungTT = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("istrungTT");
                IsCheckedSua_Thue = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_Thue");
                IsCheckedSua_tkthue = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("IsCheckedSua_tkthue");
                Use_tax = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("Use_tax");
                Check_CtrowNum = (JalroTra.CodeValueBindingObject)this.FormMain.FindResource("Check_CtrowNum");
             // English labels are longer, so both buttons widen and the first column of each
             // layout grows to 112.
             if (StartUpTrans.M_LAN == "E")
              {
                btnSoHD.Width = 100;
                GrdLayout22.ColumnWidths = "112,*";
                btnTaoPc.Width = 100;
                grd_TaoPc.ColumnWidths = "112,*";
              }
              // M_MAU_THUE_CK = "1" is the only value that keeps the four invoice-form and serial
              // controls visible. Every other value collapses them and gives their five columns
              // (positions 10 to 14) zero width. In Vietnamese with "1", GrdLayout27 keeps the
              // column widths it already has.
              if (StartUpTrans.M_LAN == "V")
              {
                if(!StartUp.M_MAU_THUE_CK.Equals("1"))
                {
                   GrdLayout27.ColumnWidths="100,40,12,53,90,12,40,90,12,0,0,0,0,0,12,78,43,140,*";
                   tblmau_hd.Visibility = Visibility.Collapsed;
                   txtmau_hd.Visibility = Visibility.Collapsed;
                   tblso_seri_hd.Visibility = Visibility.Collapsed;
                   txtky_hieu.Visibility = Visibility.Collapsed;
                }
              }
              else
              {
                if(StartUp.M_MAU_THUE_CK.Equals("1"))
                {
                   GrdLayout27.ColumnWidths="100,40,12,33,90,12,27,90,12,79,90,12,58,90,12,56,43,140,*";
                }
                else
                {
                   GrdLayout27.ColumnWidths="100,40,12,33,90,12,27,90,12,0,0,0,0,0,12,56,43,140,*";
                   tblmau_hd.Visibility = Visibility.Collapsed;
                   txtmau_hd.Visibility = Visibility.Collapsed;
                   tblso_seri_hd.Visibility = Visibility.Collapsed;
                   txtky_hieu.Visibility = Visibility.Collapsed;
                }
              }
                // Sd2Dvt carries the option both as text and as a bool that is true only for "1".
                Sd2Dvt.Text = StartUp.M_2DVT_CK;
                Sd2Dvt.Value = (StartUp.M_2DVT_CK == "1");
								// The one-way binding makes the form's IsEditModeProperty follow
								// IsInEditMode.Value. Setting that property directly would not
								// feed back into the resource.
								Binding b = new Binding("Value");
								b.Source = IsInEditMode;
								b.Mode = BindingMode.OneWay;
								this.SetBinding(IsEditModeProperty, b);

                // Hidden, not Collapsed, keeps the space of the balance label and box, so the
                // controls around them do not shift.
                if(JalroTra.Sys.Option.M_CDKH13 == "0")
              	{
              		this.tblso_du_kh.Visibility = Visibility.Hidden;
              		this.txtso_du_kh.Visibility = Visibility.Hidden;
              	}

                #region FreeCodeField

                // The trailing 1 and 2 tell the two grids apart in the same FreeCodeField setup
                // for this voucher code.
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartUp.SysObj, this.GrdCt, StartUpTrans.Ma_ct, 1);
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartUp.SysObj, this.GrdCtgt, StartUpTrans.Ma_ct, 2);

                #endregion

                // LoadData and the reads of DefaultView[0] rely on at least one row. The flags are
                // true only when the stored column is "1".
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    LoadData();
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsCheckedSua_tkthue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString() == "1";

                }
                // This reads the currency of the filtered first view row. Voucher_Ma_nt0.Value is
                // true when it matches M_ma_nt0.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                Voucher_Lan0.Value = M_LAN.Equals("V");
                loaddataDu13();
                // Old_ma_kho keeps the warehouse of the first visible detail line. It is left
                // unchanged when the voucher has no lines.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                  Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
                this.SetFocusToolbar();

                // Each field lookup first checks that the name exists, so a layout without these
                // fields is skipped. Both stock columns stay visible only when M_TON_KHO13 is "1",
                // and ton13_dvt_hai also needs M_TON_KHO13_2DVT "3".
                if (JalroTra.Sys.Option.M_TON_KHO13 != "1")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                        GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                if (StartUp.M_TON_KHO13_2DVT != "3")
                {
                    if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
                        GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
                // For example, M_TON_KHO13 "1" with M_TON_KHO13_2DVT "2" shows only ton13, at
                // width 80. With "3", both columns show and ton13 gets the language-specific
                // label.
                if (JalroTra.Sys.Option.M_TON_KHO13 == "1")
                    if (StartUp.M_TON_KHO13_2DVT != "3")
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            GrdCt.FieldLayouts[0].Fields["ton13"].Width = new FieldLength(80);
                if (JalroTra.Sys.Option.M_TON_KHO13 == "1")
                    if (StartUp.M_TON_KHO13_2DVT == "3")
                        if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
                            GrdCt.FieldLayouts[0].Fields["ton13"].Label = (StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit");

                #region dmhtkd
                    string dmhtkd;
                    // "2" or "3" keeps ten_vt, and "1" or "3" keeps dia_chi. With "1", ten_vt is
                    // hidden and dia_chi stays. Hidden fields also get zero width so they take no
                    // space in the grid.
                    dmhtkd = StartUp.SysObj.GetOption("M_DC_THUE_CK").ToString();
                    if (dmhtkd != "2" && dmhtkd != "3")
                    {
                        if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "ten_vt"))
                        {
                            GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Visibility = Visibility.Hidden;
                            GrdCtgt.FieldLayouts[0].Fields["ten_vt"].Width = new FieldLength(0);
                        }
                    }
                    if (dmhtkd != "1" && dmhtkd != "3")
                    {
                        if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "dia_chi"))
                        {
                            GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Visibility = Visibility.Hidden;
                            GrdCtgt.FieldLayouts[0].Fields["dia_chi"].Width = new FieldLength(0);
                        }
                    }
                #endregion

                #region mau_thuek
                    string mau_thuek_hd;
                    // This reads the same option that chose the header column widths above, so the
                    // grid and the header hide the invoice-form details together.
                    mau_thuek_hd = StartUp.SysObj.GetOption("M_MAU_THUE_CK").ToString();
                    if (mau_thuek_hd != "1")
                    {
                        if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "kh_mau_hd"))
                        {
                            GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Visibility = Visibility.Collapsed;
                            GrdCtgt.FieldLayouts[0].Fields["kh_mau_hd"].Width = new FieldLength(0);
                        }
                        if (GrdCtgt.FieldLayouts[0].Fields.Any(x => x.Name == "so_seri0"))
                        {
                            GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Visibility = Visibility.Collapsed;
                            GrdCtgt.FieldLayouts[0].Fields["so_seri0"].Width = new FieldLength(0);
                        }
                    }
                #endregion

                #region Auto thong tin tra cuu hoa don
                // Unlike the blocks above, link_tracuu and ma_tracuu are used without first
                // checking that the names exist.
                if(JalroTra.Sys.Option["M_LINK_TRACUU_HD"].ToString() != "1")
                {
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["link_tracuu"].Width = new FieldLength(0);
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Visibility = Visibility.Collapsed;
                    GrdCtgt.FieldLayouts[0].Fields["ma_tracuu"].Width = new FieldLength(0);
                }
                #endregion

                #region ReadOnly fields
                FieldCollection ctFields = GrdCt.FieldLayouts[0].Fields;
                // Only these names stay editable. Every other field of GrdCt is made read-only in
                // the loop below. Names are trimmed before the compare.
                List<string> editableFields = new List<string>() { "ma_vt", "ten_vt", "dvt", "ma_kho_i", "so_luong", "gia_nt0", "tien_nt0", "cp_nt", "gia_nt", "thue_nt", "tk_vt", "gia0", "tien0", "cp", "gia", "thue", "so_pn" };
                foreach (Field field in ctFields)
                {
                    // editorStyle is the same object as field.Settings.EditorStyle. Adding the
                    // setter therefore changes the existing style, and the assignment puts that
                    // same instance back.
                    Style editorStyle = field.Settings.EditorStyle;
                    if (!editableFields.Contains(field.Name.Trim()))
                    {
                        if (field.Settings.EditorStyle != null)
                        {
                            // The editor is chosen by the style's target type name. A type not in
                            // these cases, or a field with no style, stays editable.
                            switch (field.Settings.EditorStyle.TargetType.Name)
                            {
                                case "XamTextEditor":
                                case "NumericTextBox":
                                case "DateTextBox":
                                case "ExRateTextBox":
                                    editorStyle.Setters.Add(new Setter(Infragistics.Windows.Editors.ValueEditor.IsReadOnlyProperty, true));
                                    field.Settings.EditorStyle = editorStyle;
                                    break;
                                case "ControlHostEditor":
                                    // This assumes the first setter of a ControlHostEditor style
                                    // is a setter whose value is a DataTemplate. Read-only is then
                                    // set on the template's root factory only when that root is an
                                    // AutoCompleteTextBox, so other hosted controls are not
                                    // changed.
                                    Setter templateSetter = field.Settings.EditorStyle.Setters[0] as Setter;
                                    FrameworkElementFactory visualTree = (templateSetter.Value as DataTemplate).VisualTree;
                                    if (visualTree.Type.Name.Equals("AutoCompleteTextBox"))
                                    {
                                        visualTree.SetValue(JalroTra.AutoCompleteTextBox.IsReadOnlyProperty, true);
                                    }
                                    break;
                            }
                        }
                    }
                }
                #endregion

                // This reads row 0 of the filtered view without the row-count check used above.
                Ma_GD_Value.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString();
                // At Background priority the work runs after pending data-binding and render work.
                // By then txttk_i, txtMa_kh_i and cbMa_nt hold the bound voucher's values for
                // check_trungTT.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    this.istrungTT.Value = StartUp.check_trungTT(this.txttk_i.Text, this.txtMa_kh_i.Text, this.cbMa_nt.Text);
                    // Check_CtrowNum is true exactly when the filtered detail view has at least
                    // one line.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    	Check_CtrowNum.Value  = false;
                    else
                    	Check_CtrowNum.Value  = true;
                }));
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        #region Load Data
        /// <summary>
        /// LoadData
        /// </summary>
        private void LoadData()
        {
            // One stt_rec from row iRow filters all three tables, so the header, the detail lines
            // and the GrdCtgt lines always show the same voucher.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            // All six panels share the filtered table-0 view. Each panel binds to its current row,
            // which is the selected record.
            this.GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            this.GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdTongChiPhi.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

            // GrdCt and GrdCp share one view of table 1, so a filter change refreshes both grids.
            this.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            this.GrdCp.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
            this.GrdCtgt.DataSource = StartUpTrans.DsTrans.Tables[2].DefaultView;

            txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
            // With only one status option there is nothing to choose, so the list is disabled.
            if (StartUpTrans.tbStatus.DefaultView.Count == 1)
            {
                txtStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// V Dau
        /// </summary>
        private void V_Dau()
        {
						// savedRow lets the method clear lblSo_ct_pb only when the shown record
						// changes.
						var savedRow = iRow;
            // With two or more rows, the first record is row 1, so row 0 is shown only when it is
            // the only row. For example, 5 rows give iRow = 1 and 1 row gives 0.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
            }
            else
            {
                iRow = 0;
            }
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            // DefaultView[0] is the single row left by the new filter, so this is the new record's
            // currency.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
						if (savedRow != iRow)
						  lblSo_ct_pb.Text = "";
        }

        /// <summary>
        /// V Truoc
        /// </summary>
        private void V_Truoc()
        {
						var savedRow = iRow;
            // The lower bound is 1, matching V_Dau, so stepping back stops at row 1. For example,
            // iRow 3 becomes 2, while iRow 1 stays and nothing is refiltered.
            if (iRow > 1)
            {
                iRow--;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
						// When no step was taken, savedRow equals iRow and the label is kept.
						if (savedRow != iRow)
						  lblSo_ct_pb.Text = "";
        }

        /// <summary>
        /// V Sau
        /// </summary>
        private void V_Sau()
        {
						var savedRow = iRow;
            // The upper bound is the last index. With 5 rows, iRow 4 stays and nothing is
            // refiltered, while iRow 2 becomes 3.
            if (iRow < (StartUpTrans.DsTrans.Tables[0].Rows.Count - 1))
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
						if (savedRow != iRow)
						  lblSo_ct_pb.Text = "";
        }

        /// <summary>
        /// V Cuoi
        /// </summary>
        private void V_Cuoi()
        {
						var savedRow = iRow;
            // For example, 5 rows give iRow = 4. The filters are applied again even when iRow was
            // already 4.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
						// The label is cleared only when the jump actually moved to another row.
						if (savedRow != iRow)
							lblSo_ct_pb.Text = "";
        }
        #endregion
        #endregion
    }
}
