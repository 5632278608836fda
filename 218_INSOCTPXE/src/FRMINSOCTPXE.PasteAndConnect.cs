using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;
using LorlaNor;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace INSOCTPXE
{
    /// <summary>
    /// Interaction logic for FRMINSOCTPXE.xaml
    /// </summary>
    
    public partial class FrmINSOCTPXE : FormTrans, System.Windows.Markup.IComponentConnector
    {
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView dg = e.DataGrid as DataGridView;
            if (dg == null) return;

            DataRowView dr = rec.DataItem as DataRowView;

            decimal so_luong = rec.Cells["so_luong"].Value.ToDec();
            decimal ty_gia = txtTy_gia.nValue;

            decimal tien_nt;

            tien_nt = e.GetValue("tien_nt2").ToDec();
            if (tien_nt != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            if (tien_nt == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
            {
                decimal gia_nt = rec.Cells["gia_nt2"].Value.ToDec();
                decimal ntien_nt = rec.Cells["tien_nt2"].Value.ToDec();
                decimal ntien = rec.Cells["tien2"].Value.ToDec();

                ntien_nt = so_luong * gia_nt;
                if (txtma_nt.Text.Equals(StartupBase.M_MA_NT0))
                    ntien_nt = (gia_nt * so_luong).Round(StartUpTrans.M_ROUND);
                else
                    ntien_nt = (gia_nt * so_luong).Round(StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt2"].Value = ntien_nt;
                rec.Cells["tien2"].Value = ntien = ntien_nt * ty_gia == 0 ? ntien_nt : (ntien_nt * ty_gia).Round(StartUpTrans.M_ROUND);
            }
            tien_nt = e.GetValue("tien_nt").ToDec();
            if (tien_nt != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            if (tien_nt == 0 && e.Values.Any(x => x.Field.Name == "so_luong"))
            {
                decimal gia_nt = dr["gia_nt"].ToDec();
                decimal ntien_nt = dr["tien_nt"].ToDec();
                decimal ntien = dr["tien"].ToDec();

                ntien_nt = so_luong * gia_nt;
                if (txtma_nt.Text.Equals(StartupBase.M_MA_NT0))
                    ntien_nt = (gia_nt * so_luong).Round(StartUpTrans.M_ROUND);
                else
                    ntien_nt = (gia_nt * so_luong).Round(StartUpTrans.M_ROUND_NT);
                dr["tien_nt"] = ntien_nt;
                dr["tien"] = ntien = ntien_nt * ty_gia == 0 ? ntien_nt : (ntien_nt * ty_gia).Round(StartUpTrans.M_ROUND);
            }
        }

#if PASTED_GENERATED_CODE // pasted code generated from FrmINSOCTPXE.xaml; the markup compiler generates it again
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/INSOCTPXE;component/frminsoctpxe.xaml", System.UriKind.Relative);


#line 1 "..\..\FRMINSOCTPXE.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);


#line default
#line hidden
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.FormMain = ((INSOCTPXE.FrmINSOCTPXE)(target));

                    #line 10 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Moi += new SmVoucherLib.FormTrans.Execute(this.V_Moi);

                    #line default
                    #line hidden

                    #line 11 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Sua += new SmVoucherLib.FormTrans.Execute(this.V_Sua);

                    #line default
                    #line hidden

                    #line 12 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Nhan += new SmVoucherLib.FormTrans.Execute(this.V_Nhan);

                    #line default
                    #line hidden

                    #line 13 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Xoa += new SmVoucherLib.FormTrans.Execute(this.V_Xoa);

                    #line default
                    #line hidden

                    #line 14 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_In += new SmVoucherLib.FormTrans.Execute(this.V_In);

                    #line default
                    #line hidden

                    #line 15 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Huy += new SmVoucherLib.FormTrans.Execute(this.V_Huy);

                    #line default
                    #line hidden

                    #line 16 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_HuyHD += new SmVoucherLib.FormTrans.Execute(this.V_HuyHD);

                    #line default
                    #line hidden

                    #line 17 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Tim += new SmVoucherLib.FormTrans.Execute(this.V_Tim);

                    #line default
                    #line hidden

                    #line 18 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Xem += new SmVoucherLib.FormTrans.Execute(this.V_Xem);

                    #line default
                    #line hidden

                    #line 19 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Copy += new SmVoucherLib.FormTrans.Execute(this.V_Copy);

                    #line default
                    #line hidden

                    #line 21 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Truoc += new SmVoucherLib.FormTrans.Execute(this.V_Previous);

                    #line default
                    #line hidden

                    #line 22 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Sau += new SmVoucherLib.FormTrans.Execute(this.V_Next);

                    #line default
                    #line hidden

                    #line 23 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Dau += new SmVoucherLib.FormTrans.Execute(this.V_Top);

                    #line default
                    #line hidden

                    #line 24 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Cm_Cuoi += new SmVoucherLib.FormTrans.Execute(this.V_Bottom);

                    #line default
                    #line hidden

                    #line 25 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.Loaded += new System.Windows.RoutedEventHandler(this.FrmINSOCTPXE_Loaded);

                    #line default
                    #line hidden

                    #line 26 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.FormMain_PreviewKeyDown);

                    #line default
                    #line hidden

                    #line 27 "..\..\FRMINSOCTPXE.xaml"
                    this.FormMain.EditModeEnded += new SmVoucherLib.FormTrans.OnEditMode(this.FormMain_EditModeEnded);

                    #line default
                    #line hidden
                    return;
                case 2:
                    this.GrdLayout00 = ((JalroTra.GridLayout)(target));
                    return;
                case 3:
                    this.GridLayoutInfo = ((JalroTra.GridLayout)(target));
                    return;
                case 4:
                    this.gridInfo = ((JalroTra.GridLayout)(target));
                    return;
                case 5:
                    this.gbInfo = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 6:
                    this.GrdLayout10 = ((JalroTra.GridLayout)(target));
                    return;
                case 7:
                    this.tblma_gd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 8:
                    this.txtma_gd = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 45 "..\..\FRMINSOCTPXE.xaml"
                    this.txtma_gd.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtma_gd_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 9:
                    this.txtten_gd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 10:
                    this.tblma_kho_x = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 11:
                    this.txtMa_kho_x = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 52 "..\..\FRMINSOCTPXE.xaml"
                    this.txtMa_kho_x.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMa_kho_x_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 12:
                    this.txtTen_kho = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 13:
                    this.tblma_kho_n = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 14:
                    this.txtMa_kho_n = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 59 "..\..\FRMINSOCTPXE.xaml"
                    this.txtMa_kho_n.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMa_kho_n_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 15:
                    this.txtTen_kho_N = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 16:
                    this.tblong_ba = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 17:
                    this.txtOng_ba = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 18:
                    this.tbldien_giai = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 19:
                    this.txtDien_giai = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 20:
                    this.gbPNDC = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 21:
                    this.GrdLayout_pndc = ((JalroTra.GridLayout)(target));
                    return;
                case 22:
                    this.tblma_qs_pn = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 23:
                    this.txtMa_qs_pn = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 98 "..\..\FRMINSOCTPXE.xaml"
                    this.txtMa_qs_pn.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMa_qs_pn_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 24:
                    this.tblso_ct_pn = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 25:
                    this.txtSo_ct_pn = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 26:
                    this.gbVoucher = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 27:
                    this.GrdVoucher = ((JalroTra.GridLayout)(target));
                    return;
                case 28:
                    this.tblngay_ct = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 29:
                    this.txtNgay_ct = ((JalroTra.DateTextBox)(target));

                    #line 126 "..\..\FRMINSOCTPXE.xaml"
                    this.txtNgay_ct.LostFocus += new System.Windows.RoutedEventHandler(this.txtNgay_ct_LostFocus);

                    #line default
                    #line hidden
                    return;
                case 30:
                    this.tblngay_lct = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 31:
                    this.txtngay_lct = ((JalroTra.DateTextBox)(target));

                    #line 130 "..\..\FRMINSOCTPXE.xaml"
                    this.txtngay_lct.LostFocus += new System.Windows.RoutedEventHandler(this.txtngay_lct_LostFocus);

                    #line default
                    #line hidden
                    return;
                case 32:
                    this.tblma_qs = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 33:
                    this.txtMa_qs = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 134 "..\..\FRMINSOCTPXE.xaml"
                    this.txtMa_qs.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtMa_qs_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 34:
                    this.tblso_ct = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 35:
                    this.txtSo_ct = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 36:
                    this.GrNT = ((JalroTra.GridLayout)(target));
                    return;
                case 37:
                    this.tblTy_gia = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 38:
                    this.txtma_nt = ((JalroTra.AutoCompleteTextBox)(target));

                    #line 155 "..\..\FRMINSOCTPXE.xaml"
                    this.txtma_nt.PreviewLostFocus += new JalroTra.AutoCompleteTextBox.Lost_Focus(this.txtma_nt_PreviewLostFocus);

                    #line default
                    #line hidden
                    return;
                case 39:
                    this.txtTy_gia = ((JalroTra.ExRateTextBox)(target));

                    #line 156 "..\..\FRMINSOCTPXE.xaml"
                    this.txtTy_gia.GotFocus += new System.Windows.RoutedEventHandler(this.txtTy_gia_GotFocus);

                    #line default
                    #line hidden

                    #line 157 "..\..\FRMINSOCTPXE.xaml"
                    this.txtTy_gia.LostFocus += new System.Windows.RoutedEventHandler(this.txtTy_gia_LostFocus);

                    #line default
                    #line hidden
                    return;
                case 40:
                    this.GrStatus = ((JalroTra.GridLayout)(target));
                    return;
                case 41:
                    this.tblstatus = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 42:
                    this.txtStatus = ((Infragistics.Windows.Editors.XamComboEditor)(target));
                    return;
                case 43:
                    this.txtsl_in = ((JalroTra.NumericTextBox)(target));
                    return;
                case 44:
                    this.GrdLayout15 = ((JalroTra.GridLayout)(target));
                    return;
                case 45:
                    this.TabInfo = ((Infragistics.Windows.Controls.XamTabControl)(target));

                    #line 166 "..\..\FRMINSOCTPXE.xaml"
                    this.TabInfo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabInfo_SelectionChanged);

                    #line default
                    #line hidden
                    return;
                case 46:
                    this.tabItemHT = ((Infragistics.Windows.Controls.TabItemEx)(target));
                    return;
                case 47:
                    this.GrdLayoutCT = ((JalroTra.GridLayout)(target));
                    return;
                case 48:
                    this.DragDropGrid = ((JalroTra.DragDropBasicGridView)(target));
                    return;
                case 49:
                    this.XamDataGridLayout = ((System.Windows.Controls.Grid)(target));
                    return;
                case 50:
                    this.GrdCt = ((JalroTra.DataGridView)(target));

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.PreviewEditModeEnded += new JalroTra.DataGridView.PreEditModeEnded(this.GrdCt_EditModeEnded);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.AddNewRecord += new JalroTra.DataGridView.AddNewRecordHandle(this.GrdCt_AddNewRecord);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.RecordDelete += new JalroTra.DataGridView.RecordsDeleteHandle(this.GrdCt_RecordDelete);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.KeyUp += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyUp);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.KeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_KeyDown);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.GrdCt_PreviewKeyDown);

                    #line default
                    #line hidden

                    #line 186 "..\..\FRMINSOCTPXE.xaml"
                    this.GrdCt.EditModeEnded += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs>(this.GrdCt_EditModeEnded_1);

                    #line default
                    #line hidden
                    return;
                case 51:
                    this.tabPHInfo = ((Infragistics.Windows.Controls.TabItemEx)(target));
                    return;
                case 52:
                    this.gridlayout40 = ((JalroTra.GridLayout)(target));
                    return;
                case 53:
                    this.tblso_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 54:
                    this.txtso_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 55:
                    this.tblngay_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 56:
                    this.txtngay_lenhdd = ((JalroTra.DateTextBox)(target));
                    return;
                case 57:
                    this.tblcua_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 58:
                    this.txtcua_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 59:
                    this.tblviec_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 60:
                    this.txtviec_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 61:
                    this.tblmst_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 62:
                    this.txtmst_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 63:
                    this.tblnvc_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 64:
                    this.txtnvc_lenhdd = ((System.Windows.Controls.TextBox)(target));

                    #line 225 "..\..\FRMINSOCTPXE.xaml"
                    this.txtnvc_lenhdd.GotFocus += new System.Windows.RoutedEventHandler(this.txtnvc_lenhdd_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 65:
                    this.tblhd_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 66:
                    this.txthd_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 67:
                    this.tblphuong_tien_lenhdd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 68:
                    this.txtphuong_tien_lenhdd = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 69:
                    this.tblhd_tenkhoxuat = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 70:
                    this.txthd_tenkhoxuat = ((System.Windows.Controls.TextBox)(target));

                    #line 241 "..\..\FRMINSOCTPXE.xaml"
                    this.txthd_tenkhoxuat.GotFocus += new System.Windows.RoutedEventHandler(this.txthd_tenkhoxuat_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 71:
                    this.tblhd_tenkhonhap = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 72:
                    this.txthd_tenkhonhap = ((System.Windows.Controls.TextBox)(target));

                    #line 246 "..\..\FRMINSOCTPXE.xaml"
                    this.txthd_tenkhonhap.GotFocus += new System.Windows.RoutedEventHandler(this.txthd_tenkhonhap_GotFocus);

                    #line default
                    #line hidden

                    #line 247 "..\..\FRMINSOCTPXE.xaml"
                    this.txthd_tenkhonhap.LostFocus += new System.Windows.RoutedEventHandler(this.txthd_tenkhonhap_LostFocus);

                    #line default
                    #line hidden
                    return;
                case 73:
                    this.tabPHInfoTT68 = ((Infragistics.Windows.Controls.TabItemEx)(target));
                    return;
                case 74:
                    this.gridlayout40TT68 = ((JalroTra.GridLayout)(target));
                    return;
                case 75:
                    this.tblten_nguoi_xuat_hang = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 76:
                    this.txtten_nguoi_xuat_hang = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 77:
                    this.tblmst_nguoi_xuat_hang = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 78:
                    this.txtmst_nguoi_xuat_hang = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 79:
                    this.tblso_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 80:
                    this.txtso_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 81:
                    this.tblngay_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 82:
                    this.txtngay_lenhddTT68 = ((JalroTra.DateTextBox)(target));
                    return;
                case 83:
                    this.tblcua_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 84:
                    this.txtcua_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 85:
                    this.tblviec_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 86:
                    this.txtviec_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 87:
                    this.tbldia_chi_kho_xuatTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 88:
                    this.txtdia_chi_kho_xuatTT68 = ((System.Windows.Controls.TextBox)(target));

                    #line 284 "..\..\FRMINSOCTPXE.xaml"
                    this.txtdia_chi_kho_xuatTT68.GotFocus += new System.Windows.RoutedEventHandler(this.txtdia_chi_kho_xuatTT68_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 89:
                    this.tblnvc_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 90:
                    this.txtnvc_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));

                    #line 286 "..\..\FRMINSOCTPXE.xaml"
                    this.txtnvc_lenhddTT68.GotFocus += new System.Windows.RoutedEventHandler(this.txtnvc_lenhddTT68_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 91:
                    this.tblphuong_tien_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 92:
                    this.txtphuong_tien_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 93:
                    this.tblhd_lenhddTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 94:
                    this.txthd_lenhddTT68 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 95:
                    this.tblten_nguoi_nhan_hangTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 96:
                    this.txttblten_nguoi_nhan_hangTT68 = ((System.Windows.Controls.TextBox)(target));

                    #line 301 "..\..\FRMINSOCTPXE.xaml"
                    this.txttblten_nguoi_nhan_hangTT68.GotFocus += new System.Windows.RoutedEventHandler(this.txttblten_nguoi_nhan_hangTT68_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 97:
                    this.tbldia_chi_kho_nhapTT68 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 98:
                    this.txtdia_chi_kho_nhapTT68 = ((System.Windows.Controls.TextBox)(target));

                    #line 306 "..\..\FRMINSOCTPXE.xaml"
                    this.txtdia_chi_kho_nhapTT68.GotFocus += new System.Windows.RoutedEventHandler(this.txtdia_chi_kho_nhapTT68_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 99:
                    this.tblmst_nguoi_xuat_hangTT8 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 100:
                    this.txttblmst_nguoi_xuat_hangTT8 = ((System.Windows.Controls.TextBox)(target));

                    #line 311 "..\..\FRMINSOCTPXE.xaml"
                    this.txttblmst_nguoi_xuat_hangTT8.GotFocus += new System.Windows.RoutedEventHandler(this.txttblmst_nguoi_xuat_hangTT8_GotFocus);

                    #line default
                    #line hidden
                    return;
                case 101:
                    this.tabHDDT = ((Infragistics.Windows.Controls.TabItemEx)(target));
                    return;
                case 102:
                    this.gridlayoutHDDT = ((JalroTra.GridLayout)(target));
                    return;
                case 103:
                    this.gridlayoutHDDT10 = ((JalroTra.GridLayout)(target));
                    return;
                case 104:
                    this.tblsd_hddt_yn = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 105:
                    this.txtsd_hddt_yn = ((JalroTra.MaskedTextBox)(target));

                    #line 324 "..\..\FRMINSOCTPXE.xaml"
                    this.txtsd_hddt_yn.LostFocus += new System.Windows.RoutedEventHandler(this.txtsd_hddt_yn_LostFocus);

                    #line default
                    #line hidden
                    return;
                case 106:
                    this.tblsd_hd_des = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 107:
                    this.btnPhatHanh = ((System.Windows.Controls.Button)(target));

                    #line 335 "..\..\FRMINSOCTPXE.xaml"
                    this.btnPhatHanh.Click += new System.Windows.RoutedEventHandler(this.btnPhatHanh_Click);

                    #line default
                    #line hidden
                    return;
                case 108:
                    this.btnHuyHDDT = ((System.Windows.Controls.Button)(target));

                    #line 339 "..\..\FRMINSOCTPXE.xaml"
                    this.btnHuyHDDT.Click += new System.Windows.RoutedEventHandler(this.btnHuyHDDT_Click);

                    #line default
                    #line hidden
                    return;
                case 109:
                    this.tblmau_hddt = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 110:
                    this.txtmau_hddt = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 111:
                    this.tblso_seri_hddt = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 112:
                    this.txtky_hieu = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 113:
                    this.tblso_ct_hddt = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 114:
                    this.txtso_ct_hddt = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 115:
                    this.tblstatus_hddt = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 116:
                    this.txtstatus = ((JalroTra.MaskedTextBox)(target));
                    return;
                case 117:
                    this.tblstatus_des = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 118:
                    this.tblty_gia_hd = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 119:
                    this.txtTy_gia_hd = ((JalroTra.ExRateTextBox)(target));
                    return;
                case 120:
                    this.txtTy_gia_hd1 = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 121:
                    this.tabItemNote = ((Infragistics.Windows.Controls.TabItemEx)(target));
                    return;
                case 122:
                    this.gridlayout50 = ((JalroTra.GridLayout)(target));
                    return;
                case 123:
                    this.tblGhi_chu = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 124:
                    this.txtghi_chu = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 125:
                    this.btnDinhkem = ((System.Windows.Controls.Button)(target));

                    #line 413 "..\..\FRMINSOCTPXE.xaml"
                    this.btnDinhkem.Click += new System.Windows.RoutedEventHandler(this.btnDinhkem_Click);

                    #line default
                    #line hidden
                    return;
                case 126:
                    this.GrdIsChecked = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 127:
                    this.ChkSuaGia = ((System.Windows.Controls.CheckBox)(target));

                    #line 419 "..\..\FRMINSOCTPXE.xaml"
                    this.ChkSuaGia.Click += new System.Windows.RoutedEventHandler(this.ChkSuaGia_Click);

                    #line default
                    #line hidden
                    return;
                case 128:
                    this.textBlock2 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 129:
                    this.BtnChonPn = ((System.Windows.Controls.Button)(target));

                    #line 423 "..\..\FRMINSOCTPXE.xaml"
                    this.BtnChonPn.Click += new System.Windows.RoutedEventHandler(this.BtnChonPn_Click);

                    #line default
                    #line hidden
                    return;
            }
            this._contentLoaded = true;
        }
#endif
    }
}
