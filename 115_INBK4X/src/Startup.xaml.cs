/*
 * Filter dialog for the report. On load it connects the txtMaKhach, txtMaKho and txtMaVT lookups,
 * shows their names in the chosen language and sizes the so_ct boxes from the database field
 * length. Confirming validates the dates, writes header info into StartUp.dtInfo, hides the dialog
 * and starts the first load. Hiding instead of closing matters: Closed ends the application, and
 * the browse grid later calls GetFilter on this same instance. GetFilter turns the field values
 * into a SQL condition string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using INBK4X.Properties;
using SmReport;

 

namespace INBK4X
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public FormLoc()
        {
            InitializeComponent();
            // Set before Loaded runs, which copies it into the lookups and reads field lengths
            // through it.
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaKhach.SysObj = txtMaVT.SysObj = BindingSysObj;
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();
            // Each label shows the name column when M_LAN is V, otherwise the 2-suffixed column;
            // it stays empty when the lookup has no match.
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : (StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString());
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : (StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString());
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : (StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString());
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.tableList;
            SysFunc.LoadIcon(this);
            // so_ct input is capped at the database column length, the same length GetFilter pads
            // to.
            int _len = BindingSysObj.GetDatabaseFieldLength("so_ct");
            txtso_ct1.MaxLength = _len;
            txtso_ct2.MaxLength = _len;

            txtMaKhach.IsFocus = true;
        }
        void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks run in this order: start date valid, end date valid, start set, end set, start
        /// not after end. The first failure shows its message, focuses the box and stops.
        /// </summary>
        void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            

            if (!(TxtStartDateTime).IsValueValid)
            {
                ExMessageBox.Show(325, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtStartDateTime.Focus();
                return;
            }
            if (!(TxtEndDateTime).IsValueValid)
            {
                ExMessageBox.Show(330, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtEndDateTime.Focus();
                return;
            }
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(335, StartupBase.SysObj, "Chưa vào Từ ngày!");
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(340, StartupBase.SysObj, "Chưa vào Đến ngày!");
                TxtEndDateTime.Focus();
                return;
            }
            // A reversed range puts focus on the end date.
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(350, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                TxtEndDateTime.Focus();
                return;
            }
            string filter = GetFilter();
            // Dates go into the header row as dd-MM-yyyy text for the report.
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            StartUp.dtInfo.Rows[0]["ma_kh"] = txtMaKhach.Text.Trim();
            // Names are overwritten only when the lookup matched; otherwise the earlier values
            // stay.
            if (txtMaKhach.RowResult != null)
            {
                StartUp.dtInfo.Rows[0]["ten_kh"] = txtMaKhach.RowResult["ten_kh"].ToString();
                StartUp.dtInfo.Rows[0]["ten_kh2"] = txtMaKhach.RowResult["ten_kh2"].ToString();
            }
           // Hide, not Close: Closed shuts the application down, and the grid's CTRL_R handler
           // still calls GetFilter on this form.
           Hide();
           // cbMauBaoCao2's value selects the browse layout and totals.
           StartUp.CallGridVouchers(true, filter, int.Parse(cbMauBaoCao2.Value.ToString()));
        }
        public string GetFilter()
        {
            // The fixed opening lets every optional clause start with " and ".
            string filter = " 1=1 and nxt = 2 ";
            int len = BindingSysObj.GetDatabaseFieldLength("so_ct");
            if (!string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                // so_ct text is left-padded to the field length before comparing; with length 8,
                // "123" becomes five spaces followed by 123. Single quotes are doubled.
                filter += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(len, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtso_ct2.Text.Trim()))
            {
                filter += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(len, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                // Dates become quoted yyyyMMdd literals through ConvertDataToSql.
                filter += " and ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                filter += " and ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                // Prefix match on ma_dvcs.
                filter += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // ma_kh and ma_vt are compared after trimming the column; ma_kho is compared as
                // stored.
                filter += " and rtrim(ltrim(ma_kh)) = '" + txtMaKhach.Text.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                filter += " and rtrim(ltrim(ma_vt)) = '" + txtMaVT.Text.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                filter += " and ma_kho = '" + txtMaKho.Text.Replace("'", "''") + "'";
            }
            int ma_gd = 0;
            // A nonzero integer from cbLoaiHD adds a ma_gd condition; 0 or a non-number adds
            // nothing.
            if (int.TryParse(cbLoaiHD.Value.ToString(), out ma_gd))
            {
                if (ma_gd != 0)
                {
                    filter += " and ma_gd = " + ma_gd;
                }
            }

            // Builds the grid-search condition first; its first entry, when non-empty, is appended
            // as one more clause.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            return filter;
        }
        /// <summary>
        /// Quotes a value by its type name: strings get inner quotes doubled, DateTime becomes
        /// yyyyMMdd, anything else uses its ToString text.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sValue = string.Format("'{0}'", value);
                    break;
            }
            return sValue;
        }

        /// <summary>
        /// Clears the label when there is no match, whereas the txtMaVT and txtMaKho handlers clear
        /// it only on empty text and keep the old name when the text finds no match.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                this.lblTenKhach.Text = StartUp.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else
            {
                this.lblTenKhach.Text = "";
            }
        }

        /// <summary>
        /// Escape closes the form, and through Closed that ends the application.
        /// </summary>
        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    this.lblTenVT.Text = StartUp.M_LAN.Equals("V") ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
                lblTenVT.Text = string.Empty;
        }

        /// <summary>
        /// Closing the filter form at any point, including Cancel, ends the application.
        /// </summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    this.lblTenKho.Text = StartUp.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
                lblTenKho.Text = string.Empty;
        }

        private void txtMaKho_LostFocus_1(object sender, RoutedEventArgs e)
        {

        }



    }
}
