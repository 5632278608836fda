/*
 * A dialog that lists linked account codes with their names and two further columns. It reads them
 * in one query when built, and it shows only the name column that suits the current display
 * language.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using JalroTra;

using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace Covvlk1
{
    /// <summary>
    /// Interaction logic for DsTk.xaml
    /// </summary>
    public partial class DsTk : JalroTra.Form
    {        

        public DsTk()
        {
            this.InitializeComponent();
            // If M_LAN is "V" the ten_tk2 column is hidden, and if it is "E" the ten_tk column is
            // hidden; any other value leaves both columns visible.
            GrdDsTk.FieldLayouts[0].Fields["ten_tk2"].Visibility = JalroTra.StartupBase.M_LAN.Equals("V") ? Visibility.Collapsed : Visibility.Visible;
            GrdDsTk.FieldLayouts[0].Fields["ten_tk"].Visibility = JalroTra.StartupBase.M_LAN.Equals("E") ? Visibility.Collapsed : Visibility.Visible;

            base.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);

            LoadData();

        }

        private void LoadData()
        {
            try
            {
                DataTable tbl = new DataTable();

                // The LEFT JOIN keeps every row of dmtklkvv, so a code with no match in dmtk still
                // appears, with empty names.
                SqlCommand cmd = new SqlCommand(
                    "SELECT a.tk_lkvv, b.ten_tk, b.ten_tk2, a.no_co, a.tk_du FROM dmtklkvv a LEFT JOIN dmtk b ON a.tk_lkvv = b.tk ORDER BY a.tk_lkvv"
                    );

                // ExcuteReader returns a DataSet, and only its first table is shown.
                tbl = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                GrdDsTk.DataSource = tbl.DefaultView;
            }
            catch (Exception ex)
            {
                // Any failure, including an empty DataSet with no table, is logged and leaves the
                // grid without data.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }    
}
