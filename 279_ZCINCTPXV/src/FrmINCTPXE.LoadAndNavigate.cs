/*
 * Loads a transaction voucher into the form and moves between its header rows. On load it picks up
 * shared flag objects from the main form's resources and binds the edit and e-invoice state. It
 * then points the header layout and the detail grid at the first and second tables of
 * StartUpTrans.DsTrans and filters to the record at iRow. Each navigation method moves the static
 * iRow, refilters by that row's stt_rec, then refreshes the currency flags and grid column
 * visibility and calls LoadButtonPhatHanh. LoadGiaPX queues a background lookup of the voucher's
 * series in dmqs, and LoadCtGridField uses it to show or hide the second price and amount columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;
using SmErrorLib;
using System.Linq;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using SmVoucherLib;
using System.Data.SqlClient;
using System.Windows.Threading;
using SmDefine;
using System.ComponentModel;
using System.Diagnostics;
using SmReport;
using LorlaNor;
using InvtLib;
using SyslibLib;
using System.Resources;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE
    /// </summary>
    public partial class FrmINCTPXE : FormTrans
    {
        /// <summary>
        /// These shared flag objects are looked up from FormMain's resources in the Loaded handler,
        /// so they stay null until it has run; the navigation methods write to Voucher_Ma_nt0 and
        /// depend on that.
        /// </summary>
        CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Ma_nt1;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject IsInEditMode;
        CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject IsSua_tk_no;
        CodeValueBindingObject IsCheckedSua_gia;
        private CodeValueBindingObject Ty_Gia_ValueChange;
        /// <summary>
        /// Index into StartUpTrans.DsTrans.Tables[0].Rows of the record being shown; with two or
        /// more rows, stepping and V_Top keep it within 1..Count-1.
        /// </summary>
        public static int iRow;
        int iOldRow = 0;
        DataSet dsCheckData;
        public DataSet DsVitual;
        string so_ct_loc_pn = string.Empty;
        /// <summary>
        /// Count of dmqs rows with the voucher's ma_qs and is_hddt = 1; LoadGiaPX resets it to 0,
        /// and it stays 0 until the queued lookup runs.
        /// </summary>
        public int qs_hddt;

        public FrmINCTPXE()
        {
            InitializeComponent();
            Loaded += FrmINCTPXE_Loaded;
            BindingSysObj = StartupBase.SysObj;
            C_QS = txtMa_qs;
            C_NgayHT = txtNgay_ct;
            C_So_ct = txtSo_ct;
            C_Ma_nt = txtma_nt;
            // When the base currency is VND, row 5 of the e-invoice layout grid gets zero height,
            // so its controls take no space.
            if (StartUpTrans.M_ma_nt0.Equals("VND"))
                gridlayoutHDDT10.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
        }
        private void FrmINCTPXE_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                currActionTask = ActionTask.Edit;

                // iRow is static, so every instance of this form shares it. With one header row
                // or none it is reset to 0 here.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                else
                    iRow = 0;

                IsInEditMode = (CodeValueBindingObject)(FormMain).FindResource("IsInEditMode");
                IsInEInvoice = (CodeValueBindingObject)(FormMain).FindResource("IsInEInvoice");

                Voucher_Ma_nt0 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Ma_nt0");
                Voucher_Ma_nt1 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Ma_nt1");
                Voucher_Lan0 = (CodeValueBindingObject)this.FormMain.FindResource("Voucher_Lan0");

                IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
                IsSua_tk_no = (CodeValueBindingObject)FormMain.FindResource("IsSua_tk_no");

                IsCheckedSua_gia = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_gia");

                this.Ty_Gia_ValueChange = (CodeValueBindingObject)this.FormMain.FindResource("Ty_Gia_ValueChange");

                // Edit mode follows the shared flag one way only, while the e-invoice flag is
                // bound two way, so changes to IsEInvoiceProperty on this form flow back into the
                // shared object.
                Binding b = new Binding("Value");
                b.Source = IsInEditMode;
                b.Mode = BindingMode.OneWay;
                SetBinding(IsEditModeProperty, b);

                b = new Binding("Value");
                b.Source = IsInEInvoice;
                b.Mode = BindingMode.TwoWay;

                SetBinding(IsEInvoiceProperty, b);

                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();

                GrdCt.Lan = M_LAN;

                FreeCodeFieldLib.InitFreeCodeField(BindingSysObj, GrdCt, StartUpTrans.Ma_ct, 1);

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // DataFilter is keyed by the stt_rec of Rows[iRow], but the flags below are
                    // read from row 0 of the header DefaultView, not from Rows[iRow].
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    this.txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                    LoadData();

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    // sua_tien and px_gia_dd count as checked only when the text is exactly "1";
                    // any tk_dl that is non-blank after trimming turns IsSua_tk_no on.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    IsSua_tk_no.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_dl"].ToString().Trim() != "";
                    IsCheckedSua_gia.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1";
                    Ty_Gia_ValueChange.Value = true;
                }

                if (StartUp.M_SD_HDDT.Equals("1"))
                {
                    tabPHInfo.Visibility = Visibility.Visible;
                    tabHDDT.Visibility = Visibility.Visible;
                }
                else
                {
                    tabPHInfoTT68.Visibility = Visibility.Collapsed;
                    tabPHInfo.Visibility = Visibility.Collapsed;
                    tabHDDT.Visibility = Visibility.Collapsed;
                }

                // Voucher_Lan0 is true only for language option "V"; Voucher_Ma_nt0.Value is true
                // when the voucher currency equals the base currency, e.g. "VND" against "VND",
                // and false for "USD".
                Voucher_Lan0.Value = M_LAN.Equals("V");
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                TabInfo.SelectedIndex = 0;

                this.SetFocusToolbar();
                LoadGiaPX();
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                // A failure at any step shows its message and skips the rest of the setup after
                // that step.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reapplies grid field visibility for the current currency when the view changes; the
        /// indices go only to debug output, and an exception is written there and swallowed rather
        /// than shown.
        /// </summary>
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("============= DefaultView_ListChanged ============");
            System.Diagnostics.Debug.WriteLine(string.Format($"Old: {e.OldIndex}, new: {e.NewIndex}"));

            try
            {
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            catch (Exception exx)
            {
                System.Diagnostics.Debug.Write($"Error Index: {e.NewIndex}");
                System.Diagnostics.Debug.WriteLine(exx.Message + "\n");
            }
        }

        public void LoadGiaPX()
        {
            qs_hddt = 0;
            // LoadGiaPX returns before the query runs, because the lookup is queued at Background
            // priority on the UI dispatcher. LoadCtGridField repeats the same count itself, so
            // qs_hddt ends up holding the result of that second query.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                string ma_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
                SqlCommand sql_command = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
                sql_command.Parameters.AddWithValue("@ma_qs", ma_qs);
                qs_hddt = (int)Sql.ExcuteScalar(sql_command);
                LoadCtGridField();
            }));
        }

        public void LoadCtGridField()
        {
            string ma_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
            SqlCommand sql_command = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
            sql_command.Parameters.AddWithValue("@ma_qs", ma_qs);
            qs_hddt = (int)Sql.ExcuteScalar(sql_command);

            // Nothing changes unless M_SD_HDDT is "1", so the columns keep whatever state the
            // previous record left them in.
            if (StartUp.M_SD_HDDT.Equals("1"))
            {
                // Only a count of exactly 1 shows the *_nt2 columns; a count of 0, or of more than
                // one matching row, hides all four columns and sets their CellMaxWidth to 0.
                if (qs_hddt == 1)
                {
                    // string.Equals(object) is true only when the column holds a string equal to
                    // the base currency, so a DBNull ma_nt takes the else branch. A base-currency
                    // voucher hides gia2 and tien2 and caps them at CellMaxWidth 0.
                    if (StartUpTrans.M_ma_nt0.Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"]))
                    {
                        GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;

                        GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                    }
                    else
                    {
                        GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;

                        // Width.Value.Value throws when the field has no Width, so gia2 and tien2
                        // need a Width set in the layout for this branch.
                        GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
                        GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
                    }
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Visible;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Visible;
                }
                else
                {
                    GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Hidden;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Hidden;

                    GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["gia_nt2"].Settings.CellMaxWidth = 0;
                    GrdCt.FieldLayouts[0].Fields["tien_nt2"].Settings.CellMaxWidth = 0;
                }
            }
        }

        void LoadData()
        {
            // The header view feeds the form's bound controls and the detail view feeds GrdCt, so
            // DsTrans must hold at least two tables.
            GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
            GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
        }
        void V_Next()
        {
            // At the last row iRow stays where it is, but the record is still refiltered and
            // refreshed.
            if (iRow < (StartUpTrans.DsTrans.Tables[0].Rows.Count - 1))
                iRow = iRow + 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            // The flag compares the trimmed text of txtma_nt with the base currency, while Text
            // copies the untrimmed ma_nt from row 0 of the filtered view.
            Voucher_Ma_nt0.Value = this.txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            LoadButtonPhatHanh();
        }

        void V_Previous()
        {
            // Stepping back stops at 1, not 0; for example, with iRow = 1 it stays 1.
            if (iRow > 1)
                iRow = iRow - 1;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = this.txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            LoadButtonPhatHanh();
        }

        void V_Top()
        {
            // With two or more rows the top is index 1, which matches the lower bound in
            // V_Previous; with one row it is 0.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count < 2)
                iRow = 0;
            else
                iRow = 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = this.txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            LoadButtonPhatHanh();
        }

        void V_Bottom()
        {
            // Jumps to the last index; for example, 5 header rows give iRow = 4.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            Voucher_Ma_nt0.Value = this.txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            LoadButtonPhatHanh();
        }
    }
}
