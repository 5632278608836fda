using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using System.Data.SqlClient;
using System.Data;
using JalroTra;

namespace Glsnktt {
    /// <summary>
    /// Interaction logic for FrmEditTk_du.xaml
    /// </summary>
    public partial class FrmEditTk_du : Form {
        /// <summary>
        /// Key of the row to edit (stt). rowIndex must point at the same row in StartUp.DtTk_du.
        /// </summary>
        public int currSqlTableKey = -1;
        public int rowIndex = -1;
        DataTable newrow = null;
        DataTable oldrow = null;


        public FrmEditTk_du() {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            this.Loaded += new RoutedEventHandler(FrmEditTk_du_Loaded);
        }

        void FrmEditTk_du_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Loads the single row for this stt to bind the editors.
                SqlCommand sqlCmd = new SqlCommand("select * from " + StartUp.TableTk_du + " where stt=@stt order by tk_du");
                sqlCmd.Parameters.Add("@stt", SqlDbType.Int).Value = this.currSqlTableKey;
                DataTable newTb = StartupBase.SysObj.ExcuteReader(sqlCmd).Tables[0];
                newrow = newTb;
                oldrow = newTb;
                grdmain.DataContext = newrow;
                txtten_in.Focus();
            } catch (SqlException ex) {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {

            // The cached table is updated only when exactly one database row was changed.
            // AcceptChanges before copying the values keeps the cached row from looking edited.
            if (LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.TableTk_du, "stt", oldrow.Rows[0], newrow.Rows[0], StartupBase.SysObj, "stt") == 1) {
                StartUp.DtTk_du.Rows[rowIndex].AcceptChanges();
                StartUp.DtTk_du.Rows[rowIndex].BeginEdit();
                StartUp.DtTk_du.Rows[rowIndex].ItemArray = newrow.Rows[0].ItemArray;
                StartUp.DtTk_du.Rows[rowIndex].EndEdit();
            }
            // The window closes whether or not the update succeeded.
            this.Close();
        }
    }
}
