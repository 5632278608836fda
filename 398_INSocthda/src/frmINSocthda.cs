/*
 * Builds a voucher entry form on top of FormTrans. The constructor hands header controls from
 * gbInv to the base class and adjusts widths for language "E". InitLayout collapses one row when
 * the base currency is "VND", then calls SetVisibleFieldByOption. That method fetches shared
 * CodeValueBindingObject resources from FormMain, binds the base IsEditMode and IsEInvoice
 * properties two-way to two of them, and shows or hides tabs, grid fields and buttons from Option
 * and Var values.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using static JalroTra.Sys;
using LorlaNor;
using System.Windows.Controls.Primitives;
using System.Data.Odbc;

using System.Windows.Media.Animation;
using SmReport;

using SmErrorLib;

using LordeVik;

using INSocthda.Components;

using SmVoucherLib;

using Infragistics.Shared;
using System.Net.Mime;


using System.Net.NetworkInformation;




namespace INSocthda
{
    public partial class FrmINSocthda : SmVoucherLib.FormTrans
    {
        public FrmINSocthda()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so gbInv's child controls already exist when the
            // base-class fields C_QS, C_NgayHT, C_So_ct and C_Ma_nt are pointed at them.
            C_QS = gbInv.txtMa_qs;
            C_NgayHT = gbInv.txtNgay_ct;
            C_So_ct = gbInv.txtSo_ct;
            C_Ma_nt = gbInv.txtMa_nt;

            
            // Only when StartUpTrans.M_LAN is "E" does btnSoHD get width 100 and the Grd_pb
            // columns get "112,*": a fixed first column with the rest filling the remaining space.
            if (StartUpTrans.M_LAN == "E")
            {
                btnSoHD.Width = 100;
                Grd_pb.SetValue(GridLayout.ColumnWidthsProperty, "112,*");//chiều rông cuả nhãn hóa đơn phiếu bán
            }


        
        }


        #region DESIGN


        public CodeValueBindingObject Voucher_Ma_nt0;
        CodeValueBindingObject Voucher_Ma_nt1;
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// These two are static, so all form instances share them, and each call to
        /// SetVisibleFieldByOption reassigns them from FormMain.
        /// </summary>
        public static CodeValueBindingObject IsInEditMode;
        public static CodeValueBindingObject IsInEInvoice;
        CodeValueBindingObject IsCheckedSua_tien;
        CodeValueBindingObject IsCheckedSua_tkthue;
        CodeValueBindingObject IsCheckedSua_Thue;
        CodeValueBindingObject IsCheckedPx_gia_dd;
        CodeValueBindingObject Ty_Gia_ValueChange;

        CodeValueBindingObject IsCheckedCo_km;
        CodeValueBindingObject IsCheckedCo_ck;
        CodeValueBindingObject Sd2Dvt;

        public static string hinhthuc_tt;
        public DataSet DsVitual;
        DataSet dsCheckData;

        int iRow_old = 0;
        CodeChecker dsdm = new CodeChecker();
        string LastFC = "NONE";
        public bool sua_ma_kh = false;
        FrmCopy _formcopy = null;
        string pattern = "";
        string serial = "";
        string despattern = "";
        /// <summary>
        /// Splitting "3,4,5" yields the three strings "3", "4" and "5".
        /// </summary>
        string[] ma_gd_in = "3,4,5".Split(',');
        DataTable tblpb = null;


        void InitLayout()
        {

            // Row 4 of gridlayoutHDDT10 drops to zero pixels only for "VND".
            // SetVisibleFieldByOption runs afterwards in every case.
            if (Option.M_MA_NT0.Equals("VND"))
            {
                gridlayoutHDDT10.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
            }



            SetVisibleFieldByOption();
        }

        private void SetVisibleFieldByOption()
        {
            // The resources must be fetched before the SetBinding calls below, which use
            // IsInEditMode and IsInEInvoice as binding sources.
            IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
            IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
            Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
            Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
            IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
            IsCheckedSua_tkthue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tkthue");
            IsCheckedSua_Thue = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_Thue");
            IsCheckedCo_km = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_km");
            IsCheckedCo_ck = (CodeValueBindingObject)FormMain.FindResource("IsCheckedCo_ck");
			IsCheckedPx_gia_dd = (CodeValueBindingObject)FormMain.FindResource("IsCheckedPx_gia_dd");
            Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");

            Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");
            // Text keeps the raw option while Value is true only for "1"; for example, "0" or "2"
            // give false.
            Sd2Dvt.Text = Option.M_2DVT_CK;
            Sd2Dvt.Value = Option.M_2DVT_CK == "1";


       
             // TwoWay mode lets the base-class properties both follow and update the Value of the
             // shared resource objects.
             SetBinding(FormTrans.IsEditModeProperty, new System.Windows.Data.Binding("Value") { Source = IsInEditMode, Mode=BindingMode.TwoWay});  
             SetBinding(FormTrans.IsEInvoiceProperty, new System.Windows.Data.Binding("Value") { Source = IsInEInvoice, Mode = BindingMode.TwoWay});

            // The tab shows only when M_SD_HDDT is "1". Otherwise it collapses and the notes tab
            // header is chosen by language: "V" or any other value.
            if (Option.M_SD_HDDT.Equals("1"))
                tabHDDT.Visibility = Visibility.Visible;

            else
            {
                tabHDDT.Visibility = Visibility.Collapsed;
                if (StartUpTrans.M_LAN == "V")
                    tabItemTTgc.Header = "_3. Ghi chú";
                else
                    tabItemTTgc.Header = "_3. Note";
            }

            if (Option.M_CDKH13 == "0")
            {
                GrdLayoutInv.txtSoDuKH.Visibility = GrdLayoutInv.tblSoDuKH.Visibility = Visibility.Hidden;
            }

            // Searches only the first field layout of GrdCt. FirstOrDefault gives null when no
            // field is named ton13, which skips this whole block.
            var dts = GrdCt.FieldLayouts[0].Fields;
            var fTon13 = dts.FirstOrDefault(x => x.Name == "ton13");

            if (fTon13 != null)
            {
                // Example traces: M_TON_KHO13 "1" with M_TON_KHO13_2DVT "3" relabels ton13 and
                // leaves ton13_dvt_hai visible. "1" with "2" sets ton13 to width 80 and collapses
                // ton13_dvt_hai. "0" collapses both fields.
                if (Option.M_TON_KHO13!= "0")
                {
                    
                    if(Option.M_TON_KHO13_2DVT.Equals("3"))
                    { 
                    fTon13.Label =SmVoucherLib.StartUpTrans.M_LAN.Equals("V")? "Tồn kho đvt":"Stock Unit";
                    }
                
                    else
                    {
                        fTon13.Width = new FieldLength(80);
                    } 
                }
                else
                {
                    fTon13.Visibility = Visibility.Collapsed;
                    fTon13.Settings.CellMaxWidth = 0;
                    fTon13.Width = new FieldLength(0);

                    // The Any check guards the string indexer, so dts["ton13_dvt_hai"] is used
                    // only when that field exists.
                    if (dts.Any(x => x.Name == "ton13_dvt_hai"))
                        dts["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                    
                }

                // This runs independently of the branch above, so ton13_dvt_hai is collapsed
                // whenever M_TON_KHO13_2DVT is not "3", even when ton13 is shown.
                if (!Option.M_TON_KHO13_2DVT.Equals("3"))
                {
                    if (dts.Any(x => x.Name == "ton13_dvt_hai"))
                        dts["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
                }
               
            }


            // The label, the box and row 0 of gridlayout50 stay visible only when M_DC_THUE_CK is
            // "2" or "3".
            var optionDc_thue_ck = Option["M_DC_THUE_CK"].ToString();
            if (optionDc_thue_ck != "2" && optionDc_thue_ck != "3")
            {
                lbNhom_hh.Visibility = Visibility.Collapsed;
                txtNhom_hh.Visibility = Visibility.Collapsed;
                gridlayout50.RowDefinitions[0].Height = new GridLength(0);//Ẩn ListDataSource Nhóm hh trong chiết khấu
            }

            // The value is trimmed before comparing, so " 1 " still counts as "1" and keeps
            // btnPbck visible.
            var M_PBC_CT_CK = ((object)Var["M_PBCK_CT_CK"]).ToString().Trim();
            if (M_PBC_CT_CK != "1")
                btnPbck.Visibility = Visibility.Collapsed;

           // For drill-down type "1", btnViewPT1 is hidden and lblstt_rec_pt is styled blue,
           // underlined and given a hand cursor so it reads as a link.
           if(BrowseHelper.DrillDownType == "1")
            {
                btnViewPT1.Visibility = System.Windows.Visibility.Collapsed;
                lblstt_rec_pt.Foreground = System.Windows.Media.Brushes.Blue;                
                lblstt_rec_pt.Cursor = System.Windows.Input.Cursors.Hand;
                lblstt_rec_pt.TextDecorations = System.Windows.TextDecorations.Underline;  
            }

        }
        #endregion
    }

}
