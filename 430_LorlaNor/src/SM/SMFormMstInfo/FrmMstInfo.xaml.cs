using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;

namespace LorlaNor.SM.SMFormMstInfo
{
    /// <summary>
    /// Shows the registration details of a tax code (the key and value rows that
    /// SysFunc.getInfoMST returns) beside the point where the user clicked. With accept, the
    /// user can take the name and address into the voucher: ShowDialog then returns true.
    /// </summary>
    public partial class FrmMstInfo
    {
        private readonly DataTable info;
        private readonly bool showAccept;

        public FrmMstInfo(Point location, string mst, DataTable infoMst) : this(location, mst, infoMst, false, false) { }

        /// <summary>isCancel: the close button reads Cancel; showAccept: an accept button is shown.</summary>
        public FrmMstInfo(Point location, string mst, DataTable infoMst, bool isCancel, bool showAccept)
        {
            InitializeComponent();
            this.showAccept = showAccept;
            info = new DataTable();
            info.Columns.Add("label", typeof(string));
            info.Columns.Add("value", typeof(string));
            bool vie = StartupBase.M_LAN == "V";
            info.Rows.Add(vie ? "Mã số thuế" : "Tax code", mst);
            if (infoMst != null)
            {
                bool keyed = infoMst.Columns.Contains("key") && infoMst.Columns.Contains("value");
                foreach (DataRow r in infoMst.Rows)
                {
                    if (keyed) info.Rows.Add(Label(r["key"].ToString().Trim(), vie), r["value"].ToString().Trim());
                    else foreach (DataColumn c in infoMst.Columns) info.Rows.Add(Label(c.ColumnName, vie), r[c].ToString().Trim());
                }
            }
            Title = SysFunc.Cat_Dau(vie ? "Thông tin doanh nghiệp" : "Company information");
            btnAccept.Content = vie ? "Nhận" : "Accept";
            btnClose.Content = isCancel ? (vie ? "Hủy" : "Cancel") : (vie ? "Đóng" : "Close");
            btnAccept.Visibility = showAccept ? Visibility.Visible : Visibility.Collapsed;
            Left = location.X;
            Top = location.Y;
        }

        private static string Label(string key, bool vie)
        {
            switch (key)
            {
                case "ten_dorsarel_ty": return vie ? "Tên doanh nghiệp" : "Company name";
                case "dia_chi": return vie ? "Địa chỉ" : "Address";
                case "tinh_trang": return vie ? "Tình trạng" : "Status";
                case "status": return vie ? "Trạng thái" : "State";
            }
            return key;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            grdInfo.ItemsSource = info.DefaultView;
            // Keeps the window on the screen when the click was near its right or bottom edge.
            Left = System.Math.Max(0, System.Math.Min(Left, SystemParameters.WorkArea.Right - ActualWidth));
            Top = System.Math.Max(0, System.Math.Min(Top, SystemParameters.WorkArea.Bottom - ActualHeight));
            (showAccept ? btnAccept : btnClose).Focus();
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
