/*
 * Lists a report in GrdBrowse for one business-center entry, whose settings row drInfo gives the
 * procedure, the captions and the unit label. The first row-count option is selected in a
 * background pass after Loaded. Each selection change calls Reload_Data with the trimmed unit code
 * and the option's value, and ShowBaoCao rebuilds the grid.
 */
using System;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using Infragistics.Collections;
using Infragistics.Windows.Controls;
using System.Windows.Interop;
using DalnoLio;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoDorsarelNoPhaiTraQuaHan.xaml
    /// </summary>
    public partial class UC_BaoCaoDorsarelNoPhaiTraQuaHan : UserControl, IBusinessCenter
    {

        public bool IsDashboard { get; set; }

        /// <summary>
        /// Loaded only outside the designer; Reload_Data and ShowBaoCao dereference it without a
        /// check.
        /// </summary>
        public DataRow drInfo;
        public DataSet dsReport = new DataSet();
        public string Ma_dvcs { get => txtMDVCS.Text.Trim(); set => txtMDVCS.Text = value; }
        SqlCommand cmd;
        public string Id = "0";
        public ReportTypes ReportType { get => ReportTypes.Data; }

        public UC_BaoCaoDorsarelNoPhaiTraQuaHan(string id)
        {
            Id = id;
            InitializeComponent();
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (!DesignerProperties.GetIsInDesignMode(this))
                drInfo = Func.GetBusinessCenterInfo(id);
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The selection is queued rather than set directly, so it takes effect after loading
            // completes and then triggers the reload.
            Dispatcher.BeginInvoke(new Action(() => {
                cbbSoDongLoc.SelectedIndex = 0;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        public void Reload_Data(string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // The procedure name is joined into the text, while the date, unit, row count, user
            // and Id go as parameters.
            cmd.CommandText = "Exec " + drInfo["store_proc"]?.ToString() + " @Ngay, @Ma_dvcs, @top, @User_id, @Id";
            // Formats DkLoc.Ngay_bc as yyyyMMdd text, for example eight digits with the month and
            // day zero-padded.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", DkLoc.Ngay_bc);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            // The string Id is converted to an integer only at execution, so a non-numeric id
            // fails there.
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;

            dsReport = DalnoLio.Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }
        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            // Vietnamese ("V") uses the vbrowse1 captions and every other language uses ebrowse1.
            // The same text builds both the layout and the sum list.
            var captions = DalnoLio.StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(GrdBrowse, captions, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(fl);
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            LorlaNor.SysFunc.CreateSumFieldList(GrdBrowse, captions);
            Update(IsDashboard);
        }
        private void txtMDVCS_ValueChanged()
        {
            Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with an empty unit code jumps focus to the row-count combo and does not
            // reload.
            if (Keyboard.IsKeyDown(Key.Return))
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbSoDongLoc.Focus();
        }

        public void Update(bool isframe)
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            foreach (Field col in GrdBrowse.FieldLayouts[0].Fields)
            {
                // Columns can be fixed near by the user but all start in the scrolling area.
                col.Settings.AllowFixing = AllowFieldFixing.Near;
                col.FixedLocation = FixedFieldLocation.Scrollable;
            }
        }
    }
}
