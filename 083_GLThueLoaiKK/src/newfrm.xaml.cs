/*
 * Dialog whose load step caps txtGhiChu's length at the size of the ghi_chu column taken from the
 * CTGT20 field list, and whose OK handler marks it accepted and not cancelled.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SysLib;
using SmErrorLib;
using LordeVik;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
namespace GLThueLoaiKK
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        #region Constructor
        public NewFrm()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable dt = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "CTGT20");
            txtGhiChu.MaxLength = ListFunc.GetLengthColumn(dt, "ghi_chu");
        }
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // IsCancel is cleared first because setting DialogResult closes a modal window.
            base.IsCancel = false;
            base.DialogResult = true;
        }
        #endregion
    }
}
