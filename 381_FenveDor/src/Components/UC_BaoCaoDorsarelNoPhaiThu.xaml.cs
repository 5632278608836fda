/*
 * Shows a grid of rows returned by a procedure named in a configuration row, which is fetched by
 * id and run for the shared report date Ngay_bc. Choosing a row count in cbbSoDongLoc goes through
 * txtMDVCS_ValueChanged, which passes the unit code and the count to Reload_Data. Reload_Data
 * builds an Exec statement around the bracket-quoted procedure name, fills dsReport and calls
 * ShowBaoCao to lay out and bind the grid. Update then makes each column scrollable.
 */
using DalnoLio;
using LorlaNor;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DalnoLio.Sys;
using static FenveDor.DkLoc;

namespace FenveDor.Components
{
    /// <summary>
    /// Interaction logic for UC_BaoCaoDorsarelNoPhaiThu.xaml
    /// </summary>
    public partial class UC_BaoCaoDorsarelNoPhaiThu : UserControl, IBusinessCenter
    {
        /// <summary>
        /// Configuration row that supplies store_proc, vbrowse1/ebrowse1 and the unit label. It is
        /// null in design mode, so reloads depend on the runtime constructor.
        /// </summary>
        public DataRow drInfo;
        SqlCommand cmd;
        public bool IsDashboard { get; set; }

        public string Ma_dvcs { get { return txtMDVCS.Text.Trim(); } set { txtMDVCS.Text = value; } }

        public ReportTypes ReportType { get { return ReportTypes.Data; } }

        public DataSet dsReport = new DataSet();
        /// <summary>
        /// Report id text sent through an Int parameter, so it must be numeric text.
        /// </summary>
        public string Id = "0";

        public UC_BaoCaoDorsarelNoPhaiThu(string id)
        {
            Id = id;
            InitializeComponent();
            Ma_dvcs = DkLoc.M_Ma_dvcs;
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                drInfo = Func.GetBusinessCenterInfo(id);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the first row-count entry is selected after the
            // control's pending loading work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                cbbSoDongLoc.SelectedIndex = 0;
            }),
            System.Windows.Threading.DispatcherPriority.Background);
        }

        public void Reload_Data(string ma_dvcs, string sodong)
        {
            dsReport.Tables.Clear();
            cmd = new SqlCommand();
            // A plain-text command whose values are bound by position, so the order @Ngay,
            // @Ma_dvcs, @top, @User_id, @Id must match the procedure's parameter order.
            cmd.CommandText = "Exec " + QuoteProcName(drInfo["store_proc"]) + " @Ngay, @Ma_dvcs, @top, @User_id, @Id" ;
            // The report date is sent as digits only: four for the year, then two each for month
            // and day.
            cmd.Parameters.Add("@Ngay", SqlDbType.VarChar).Value = String.Format("{0:yyyyMMdd}", Ngay_bc);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 4000).Value = ma_dvcs;
            // Declared Char(2), so the row count is sent as at most two characters.
            cmd.Parameters.Add("@top", SqlDbType.Char, 2).Value = sodong;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = DalnoLio.Sys.User.M_User_Id;
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
            dsReport = Sql.ExcuteReader(cmd);
            ShowBaoCao();
            tblDonViTinh.Text = Func.Load_DonViTinh_2(drInfo);
        }

        /// <summary>
        /// Splits the name on dots, trims spaces and any existing brackets, doubles inner ], and
        /// wraps each part in brackets. Both dbo.rpt and [dbo].[rpt] give [dbo].[rpt], and a null
        /// name gives [].
        /// </summary>
        private static string QuoteProcName(object name)
        {
            string text = name?.ToString() ?? "";
            return string.Join(".", text.Split('.').Select(p => "[" + p.Trim().Trim('[', ']').Replace("]", "]]") + "]"));
        }

        public void ShowBaoCao()
        {
            GrdBrowse.FieldLayouts.Clear();
            // Language "V" selects vbrowse1 and any other language selects ebrowse1; this key sets
            // both the columns and the sum fields.
            string key = StartupBase.M_LAN.Equals("V") ? drInfo["vbrowse1"].ToString() : drInfo["ebrowse1"].ToString();
            var newLayout = SysFunc.CreateFieldLayout(GrdBrowse, key, dsReport.Tables[0]);
            GrdBrowse.FieldLayouts.Add(newLayout);
            // The rows are bound unsorted, in the order the procedure returns them.
            GrdBrowse.DataSource = dsReport.Tables[0].DefaultView;
            SysFunc.CreateSumFieldList(GrdBrowse, key);
            Update(IsDashboard);
        }

        private void txtMDVCS_ValueChanged()
        {
            // Used both when the unit changes and when a row count is chosen; both values are sent
            // as trimmed text.
            Reload_Data(txtMDVCS.Text.Trim(), cbbSoDongLoc.Value.ToString().Trim());
        }

        private void cbbSoDongLoc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            txtMDVCS_ValueChanged();
        }

        private void txtMDVCS_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in an empty unit box moves focus to the row-count list.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (string.IsNullOrEmpty(txtMDVCS.Text))
                    cbbSoDongLoc.Focus();
            }
        }

        /// <summary>
        /// Makes each field of the first layout non-fixable and scrollable; it returns early before
        /// any layout exists.
        /// </summary>
        public void Update(bool isframe)
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return;
            foreach (var fld in GrdBrowse.FieldLayouts[0].Fields)
            {
                fld.Settings.AllowFixing = AllowFieldFixing.No;
                fld.FixedLocation = FixedFieldLocation.Scrollable;
            }
        }
    }

}
