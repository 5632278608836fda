/*
 * Partial WPF voucher form built on FormTrans. The constructor loads the tax-code info image,
 * points the inherited control slots at this form's voucher-number, date, number and currency
 * controls, and reshapes two layouts from startup settings. IsNotHiden90 queries the database on
 * every read. The remaining fields hold per-form state shared with the class's other parts.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using DalnoLio;
using Sql = DalnoLio.Sql;
using SmVcLib4;
using System.Data;
using System.Data.SqlClient;
using System;
using SysLib;
using SmReport4;
using System.Net.Sockets;
using SmcbnvLib.Components;
using INSOCTPN4.Components;
using System.Runtime.Remoting.Messaging;
using Infragistics.Windows.DataPresenter;
using Infragistics.Collections;
using Arttpb;
using System.Net.NetworkInformation;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : FormTrans
    {
        #region private

        private CodeValueBindingObject Sd2Dvt;
        public static CodeValueBindingObject IsInEditMode;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        private CodeValueBindingObject IsCheckedSua_tien;
        private CodeValueBindingObject IsCheckedPn_gia_tb;
        private CodeValueBindingObject IsCheckedCo_km;
        private CodeValueBindingObject IsCheckedCo_ck;
        private CodeValueBindingObject IsCheckedSua_Thue;
        private CodeValueBindingObject IsCheckedSua_tkthue;
        private CodeValueBindingObject IsInEInvoice;
        private CodeValueBindingObject Voucher_Ma_nt1;
        private CodeValueBindingObject CustomerNameFieldEditable;

        private DataSet DsVitual;
        private DataSet dsCheckData;

        public bool IsNotHiden90
        {
            // The query runs each time the property is read. ExcuteScalar returns a non-null value
            // when dbo.v_dmloai3 has any row, so the result is false whenever that view is
            // non-empty and true only when it is empty.
            get
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "SELECT 1 FROM dbo.v_dmloai3";
                var objAnyWareHose = Sql.ExcuteScalar(cmd);
                if (objAnyWareHose != null)
                    return false;
                return true;
            }
        }
        #endregion
        public FrmINSOCTPN4()
        {
            InitializeComponent();

            // The path is built from the application base directory, so MstInfo.png must exist in
            // an Images folder there when the form is constructed.
            this.img_mst_info.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\Images\\MstInfo.png"));
            // These assignments point the inherited C_ fields at this form's own controls.
            C_QS = this.txtMa_qs;
            C_NgayHT = this.txtNgay_ct;
            C_So_ct = this.txtSo_ct;
            C_Ma_nt = this.cbMa_nt;
            // When the base currency is VND, the grid row holding txtTy_gia_hd is set to zero
            // pixels high, which hides it.
            if (StartupBase.M_MA_NT0.Equals("VND")) ((Grid)gridlayoutHDDT10).RowDefinitions[Grid.GetRow(txtTy_gia_hd)].Height = new GridLength(0, GridUnitType.Pixel);
            // For any language setting other than "V", GrdLayout27 gets thirteen fixed column
            // widths, the last a star column that fills the remaining space.
            if (StartupBase.M_LAN != "V") ((Grid)GrdLayout27).SetValue(GridLayout.ColumnWidthsProperty, "70,100,12,80,100,12,70,100,12,75,43,140,*");
        }

        public string Old_ma_thue = string.Empty, Old_thue_suat = string.Empty;

        /// <summary>
        /// Because dsdm is readonly, one CodeChecker instance serves the form for its whole
        /// lifetime.
        /// </summary>
        readonly CodeChecker dsdm = new CodeChecker();
        private bool checkBefore = false;
        private FrmCopy _formcopy = null;

        public string ma_so_thue_dmkh = string.Empty;
        private DataTable tbltt = null;
    }
}
