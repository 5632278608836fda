using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmDefine;
using SmErrorLib;

namespace SOImexInv
{
    /// <summary>
    /// The output-invoice window (written from its callers; no copy of it is in the tree).
    /// StartUp.showWindow opens it by id_hd and mode (View from F2 / "Xem", Edit from F4 /
    /// "Ghi chú") and reloads the list when ShowDialog returns true. It hosts the Componentes
    /// panels, which find it as their window: the header view for the seller, buyer and signature
    /// panels (they read its first row), the header row for the check and voucher panels, the lines
    /// and the tax-rate summary for the two grids.
    /// </summary>
    public partial class FrmMain : Form
    {
        readonly string Id_hd = "";
        private readonly ActionTask _mode = default(ActionTask);
        internal DataSet ds = null;

        internal FrmMain(string id_hd, ActionTask mode)
        {
            InitializeComponent();
            Id_hd = id_hd;
            _mode = mode;

            // Only the check panel is written back, and only in Edit; the other panels show the
            // invoice as the tax authority gave it.
            ctlNguoiBan.IsEnabled = ctlNguoiMua.IsEnabled = ctlKySo.IsEnabled = false;
            ctlKiemTra.IsEnabled = mode == ActionTask.Edit;

            LoadVc();
        }

        internal ActionTask Mode { get { return _mode; } }

        private void LoadVc()
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // SOImexInv_LoadVc is the procedure StartUp.Obrowse_F7 reads one invoice with. Its
            // result sets, as HtmlInvoiceGenerator reads them: 0 the header, 1 the lines, 2 the
            // tax-rate summary.
            SqlCommand cmd = new SqlCommand("EXEC SOImexInv_LoadVc @Id_hd");
            cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = Id_hd;
            ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count < 2 || ds.Tables[0].Rows.Count == 0) return;

            DataView ph = ds.Tables[0].DefaultView;
            pnlPh.DataContext = ph[0];
            ctlNguoiBan.DataContext = ph;
            ctlNguoiMua.DataContext = ph;
            ctlKySo.DataContext = ph;
            ctlKiemTra.DataContext = ph[0];
            ctlVoucher.DataContext = ph[0];
            ctlChitiet.GrdCt.DataSource = ds.Tables[1].DefaultView;
            if (ds.Tables.Count > 2)
                ctlThue.GrdThue.DataSource = ds.Tables[2].DefaultView;
        }

        private void OnOK_Clicked(object sender, RoutedEventArgs e)
        {
            // View writes nothing: OK closes without asking the list to reload.
            if (Mode != ActionTask.Edit)
            {
                Close();
                return;
            }

            IsCancel = false;
            if (!Save()) return;
            DialogResult = true;
        }

        /// <summary>
        /// Writes the check panel's fields (InfoKiemTra: ghi_chu, ma_tracuu, link_tracuu,
        /// noi_dung_loi) to the invoice header ph93, keyed on id_hd as ActionMenu and Func update
        /// it. Which columns this window saves is assumed from what that panel edits.
        /// </summary>
        private bool Save()
        {
            if (ds == null || ds.Tables[0].Rows.Count == 0) return false;

            // A text box still holding focus has not pushed its text into the row yet.
            TextBox focused = Keyboard.FocusedElement as TextBox;
            if (focused != null && focused.GetBindingExpression(TextBox.TextProperty) != null)
                focused.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            try
            {
                DataRowView rw = ds.Tables[0].DefaultView[0];
                rw.EndEdit();
                SqlCommand cmd = new SqlCommand("UPDATE ph93 SET ghi_chu = @ghi_chu, ma_tracuu = @ma_tracuu, link_tracuu = @link_tracuu, noi_dung_loi = @noi_dung_loi WHERE id_hd = @id_hd");
                cmd.Parameters.Add("@id_hd", SqlDbType.VarChar).Value = Id_hd;
                cmd.Parameters.Add("@ghi_chu", SqlDbType.NVarChar).Value = rw["ghi_chu"].ToString();
                cmd.Parameters.Add("@ma_tracuu", SqlDbType.VarChar).Value = rw["ma_tracuu"].ToString();
                cmd.Parameters.Add("@link_tracuu", SqlDbType.NVarChar).Value = rw["link_tracuu"].ToString();
                cmd.Parameters.Add("@noi_dung_loi", SqlDbType.NVarChar).Value = rw["noi_dung_loi"].ToString();
                // -2 is an error reply, already shown by Sql.
                return Sql.ExcuteNonQuery(cmd) != -2;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }
    }
}
