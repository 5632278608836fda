using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace Gldmpb
{
    /// <summary>
    /// The F6 window of the allocation list: for the entry Stt_rec the user picks the allocation
    /// kind (1 by job, with one debit account; 2 by account), the debit account and the
    /// coefficient accounts (DataContext, a DataF6 row), then ticks (tag) the jobs or accounts of
    /// the list procedure Gldmpb_F6 that become the entry's debit lines; OK hands them to the
    /// StartUp (DataSource), Cancel closes.
    /// </summary>
    public partial class GldmpbF6 : Form
    {
        public GldmpbF6()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        /// <summary>The allocation entry the list is for.</summary>
        public string Stt_rec { get; set; }

        /// <summary>The rows of the list, each with its tick (tag).</summary>
        public DataView DataSource { get; private set; }

        private string loadedKey;

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.SearchInit();
            ShowTenTk();
            LoadList();
            txtKieu_pb.Focus();
        }

        private void ShowTenTk()
        {
            if (txtTk.Text.Trim() == "" || txtTk.RowResult == null)
                lblTen_tk.Text = "";
            else
                lblTen_tk.Text = txtTk.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
        }

        /// <summary>
        /// Reads the list again when the kind or the account changed.
        /// </summary>
        private void LoadList()
        {
            string kieu = txtKieu_pb.Text.Trim();
            string tk = txtTk.Text.Trim();
            string key = kieu + "|" + tk;
            if (key == loadedKey) return;
            loadedKey = key;
            DataView dv = DataProvider.GetDsVVF6(Stt_rec, tk, kieu);
            if (dv != null && !dv.Table.Columns.Contains("tag"))
            {
                DataColumn tag = dv.Table.Columns.Add("tag", typeof(bool));
                foreach (DataRow r in dv.Table.Rows) r[tag] = false;
            }
            DataSource = dv;
            GrdDs.DataSource = dv;
        }

        private void txtKieu_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKieu_pb.Text.Trim() != "1" && txtKieu_pb.Text.Trim() != "2")
                txtKieu_pb.Text = "1";
            LoadList();
        }

        private void txtTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            ShowTenTk();
            LoadList();
        }

        /// <summary>
        /// The tick column is a check box the user can change; the other columns are read only.
        /// </summary>
        private void GrdDs_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            foreach (Field field in e.FieldLayout.Fields)
            {
                if (field.Name == "tag")
                {
                    field.Settings.EditAsType = typeof(bool);
                    field.Settings.EditorType = typeof(XamCheckEditor);
                    field.Settings.AllowEdit = true;
                }
                else
                    field.Settings.AllowEdit = false;
            }
        }

        private void OkCancelButton_OnOk(object sender, RoutedEventArgs e)
        {
            // The debit account and its names go on the new lines, so it must be a valid one.
            if (!txtTk.CheckLostFocus() || txtTk.Text.Trim() == "" || txtTk.RowResult == null)
            {
                Dispatcher.BeginInvoke(new Action(() => txtTk.IsFocus = true),
                                       System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            LoadList();
            if (GrdDs.ActiveRecord is DataRecord) (GrdDs.ActiveRecord as DataRecord).Update();
            DialogResult = true;
        }

        private void OkCancelButton_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
