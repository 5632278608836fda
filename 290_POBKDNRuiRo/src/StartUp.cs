/*
 * Runs a filtered report browse. Run shows FrmLoc, copies its choices into static fields, loads
 * rows from one of two stored procedures, and opens a FormBrowse grid whose columns come from the
 * menu's browse definition. The static fields are the shared state: LayDuLieuTu picks both the
 * procedure and the column layout, and the dates, unit and tax code become procedure parameters.
 * Filtering again through the toolbar button or Ctrl+R goes through Refresh with the same fields.
 * Closing the grid ends the process.
 */
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace POBKDNRuiRo
{
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// This is the single browse window shared by Run, InitToolbar and Refresh. It must be
        /// created in Run before the other two can use it.
        /// </summary>
        internal static FormBrowse obrowse = null;
        // Selected Task
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.AddNew;
        /// <summary>
        /// These stay null until a dialog returns a date. They keep their previous value when a
        /// later dialog returns no value for a date.
        /// </summary>
        public static DateTime? Ngay_ct1, Ngay_ct2;
        private DataRow CommandInfo;
        private static string Title = string.Empty;
        internal static string So_ct1 = string.Empty;
        internal static string So_ct2 = string.Empty;
        internal static string Ma_dvcs = "";
        internal static string Ma_so_thue = "";
        /// <summary>
        /// These are the two values LayDuLieuTu can take. "1" selects SP_HDDV and the first browse
        /// layout; "2" selects SP_THUE_MUA_VAO and, like any value other than "1", the second
        /// layout.
        /// </summary>
        public static readonly string HOA_DON_DAU_VAO = "1";
        public static readonly string THUE_MUA_VAO = "2";
        private static readonly string SP_HDDV = "POImexInv_LoadDataDNRR";
        private static readonly string SP_THUE_MUA_VAO = "GLTHUEBK3TT28_LoadDataDNRR";
        private static string LayDuLieuTu = string.Empty;
        
        /// <summary>
        /// Run
        /// </summary>
        override public void Run()
        {
            try
            {
                Namespace = typeof(StartUp).Namespace;
                // Get item from System master
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // This sets the default unit that FrmLoc shows when it loads. It is replaced by
                // the user's entry once the dialog returns.
                Ma_dvcs = SysObj.M_ma_dvcs.Trim();
                
                // Create Object Report
                obrowse = new FormBrowse();
               
                FrmLoc frmbrowse = new FrmLoc();
                
                // If the filter is cancelled, Run returns without loading anything, and App then
                // exits the process.
                if (frmbrowse.ShowDialog() != true) return;                

                if (frmbrowse.txtNgay_ct1.Value != null)
                    Ngay_ct1 = (DateTime)frmbrowse.txtNgay_ct1.Value;
                if (frmbrowse.txtNgay_ct2.Value != null)
                    Ngay_ct2 = (DateTime)frmbrowse.txtNgay_ct2.Value;
                Ma_dvcs = frmbrowse.txtMa_dvcs.Text.Trim();
                Ma_so_thue = frmbrowse.txtMaSoThue.Text.Trim();
                LayDuLieuTu = frmbrowse.txtLayDuLieu.Text.Trim();

                // The rounding settings are copied from system variables into SmVoucherLib before
                // any data is loaded or any grid is built.
                SmVoucherLib.StartUpTrans.M_ROUND = Convert.ToInt32(JalroTra.Sys.Var["M_ROUND"]);
                SmVoucherLib.StartUpTrans.M_ROUND_NT = Convert.ToInt32(JalroTra.Sys.Var["M_ROUND_NT"]);
                SmVoucherLib.StartUpTrans.M_ROUND_GIA = Convert.ToInt32(JalroTra.Sys.Var["M_ROUND_GIA"]);
                SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt32(JalroTra.Sys.Var["M_ROUND_GIA_NT"]);
                DataSet data = LoadData();

                //Nếu không lấy được dữ liệu --> Thoát chương trình
                if (data.Tables.Count == 0) System.Environment.Exit(0);

                //Chuỗi hiển thị sẽ có dạng: "Mã NCC:C170:110;Tên NCC: C500:150; Mã ĐT:C80:50;"
                var strBrowse = GetStringBrowse(LayDuLieuTu);

                // IsVie picks the Vietnamese or the English column, both here and in
                // GetStringBrowse.
                Title = CommandInfo[IsVie ? "bar" : "bar2"].ToString();

                Title = LorlaNor.SysFunc.Cat_Dau(Title);

                DataTable dtBrowse = data.Tables[0];

                obrowse.ObrowseView = dtBrowse.DefaultView;

                obrowse.BrowseFields = strBrowse;

                obrowse.InitFormBrowse();

                obrowse.frmBrw.Title = Title;

                // Ctrl+R in the grid reloads the data with the current static filter values.
                obrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(Obrowse_CTRL_R);
                obrowse.DataGrid.GroupByAreaLocation = GroupByAreaLocation.AboveDataArea;

                InitToolbar();

                obrowse.frmBrw.LanguageID = typeof(StartUp).Namespace + "_brw";
                // ShowDialog blocks until the grid is closed; the process exits right after.
                obrowse.ShowDialog();
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Any failure during setup is passed to ErrorLog instead of propagating. Run then
                // returns and App exits.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void InitToolbar()
        {
            LorlaNor.PrintToolBar tb = obrowse.frmBrw.ToolBar;
            System.Windows.Controls.ToolBar tbReport = tb.FindName("tbReport") as System.Windows.Controls.ToolBar;
            // If the toolbar has no tbReport element, no Filter button is added.
            if (tbReport == null) return;

            JalroTra.ToolBarButton btnFilter = new JalroTra.ToolBarButton();

            btnFilter.Text = "Tìm";
            btnFilter.Text2 = "Filter";
            btnFilter.Name = "btnFilter";
            btnFilter.ToolTip = "F3";
            btnFilter.ImagePath = @"Images\Search.png";

            btnFilter.BorderBrush = null;

            btnFilter.Click += new RoutedEventHandler(btnFilter_Click);

            // Inserting at index 1 places the button second among the report toolbar items.
            tbReport.Items.Insert(1, btnFilter);
        }

        /// <summary>
        /// Repeats Run's filter steps but reloads the open grid instead of creating a new one.
        /// Cancelling the dialog leaves the grid unchanged.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            FrmLoc frmbrowse = new FrmLoc();

            if (frmbrowse.ShowDialog() != true) return;

            if (frmbrowse.txtNgay_ct1.Value != null)
                Ngay_ct1 = (DateTime)frmbrowse.txtNgay_ct1.Value;
            if (frmbrowse.txtNgay_ct2.Value != null)
                Ngay_ct2 = (DateTime)frmbrowse.txtNgay_ct2.Value;
            Ma_dvcs = frmbrowse.txtMa_dvcs.Text.Trim();
            Ma_so_thue = frmbrowse.txtMaSoThue.Text.Trim();
            LayDuLieuTu = frmbrowse.txtLayDuLieu.Text.Trim();

            Refresh();
        }

        /// <summary>
        /// Thiết kế chuỗi hiển thị grid
        /// </summary>
        /// <param name="selectedMenu"></param>
        /// <returns></returns>
        private string GetStringBrowse(string selectedMenu)
        {
            // The browse string holds two layouts separated by '|'. For example, "A|B" yields A
            // for choice "1" and B for any other choice.
            var result = CommandInfo[IsVie ? "Vbrowse1" : "ebrowse1"].ToString().Trim();
            string[] arrGrid = result.Split('|');
            if (selectedMenu.Equals(HOA_DON_DAU_VAO))
            {
                return arrGrid[0];
            }
            return arrGrid[1];
        }

        /// <summary>
        /// Refresh after filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Obrowse_CTRL_R(object sender, EventArgs e)
        {
            Refresh();
        }

        internal void Refresh()
        {
            DataSet data = LoadData();
            DataTable dtBrowse = data.Tables[0];
            // The layout is rebuilt rather than reused because the new filter may have switched to
            // the other source and its browse layout.
            obrowse.DataGrid.FieldLayouts.Clear();
            string strBrowse = GetStringBrowse(LayDuLieuTu);
            FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, obrowse.DataGrid as JalroTra.BasicGridView, strBrowse, dtBrowse);
            obrowse.DataGrid.FieldLayouts.Add(fl);
            obrowse.DataGrid.DataSource = dtBrowse.DefaultView;
        }

        /// <summary>
        /// Lấy load load store procedure
        /// </summary>
        /// <returns></returns>
        private static System.Data.SqlClient.SqlCommand GetStoreProcedureSqlCommand()
        {
            // Only "1" and "2" name a procedure; any other value yields a command with no
            // CommandText.
            if (LayDuLieuTu.Equals(HOA_DON_DAU_VAO))
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = SP_HDDV;
                cmd.CommandType = CommandType.StoredProcedure;
                return cmd;
            }
            else if (LayDuLieuTu.Equals(THUE_MUA_VAO))
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = SP_THUE_MUA_VAO;
                cmd.CommandType = CommandType.StoredProcedure;
                return cmd;
            }

            return new System.Data.SqlClient.SqlCommand();
        }

        /// <summary>
        /// Load Data
        /// </summary>
        /// <returns></returns>
        private static DataSet LoadData()
        {
            System.Data.SqlClient.SqlCommand cmd = GetStoreProcedureSqlCommand();
            if (cmd == new System.Data.SqlClient.SqlCommand()) return new DataSet();
            cmd.CommandType = CommandType.StoredProcedure;
            // The parameters are read from the static fields at call time, so Refresh sees the
            // values just set by btnFilter_Click.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@Ma_so_thue", SqlDbType.VarChar).Value = Ma_so_thue;

            DataSet data = JalroTra.Sql.ExcuteReader(cmd);

            return data;
        }

        /// <summary>
        /// Shows an OK-only exclamation dialog of the given size, with button text in the M_LAN
        /// language, and returns the button the user clicked.
        /// </summary>
        internal static System.Windows.MessageBoxResult Show(string msg, double width, double height)
        {
            JalroTra.MsgDialog dialog = new JalroTra.MsgDialog(msg, JalroTra.Sys.Var.M_FAST_VER);
            dialog.SetMessageIcon(System.Windows.MessageBoxImage.Exclamation);
            dialog.SetMessageButton(System.Windows.MessageBoxButton.OK, JalroTra.StartupBase.M_LAN);
            dialog.SetMessageDefaultButton(System.Windows.MessageBoxResult.OK);
            dialog.SetSize(width, height);
            dialog.ShowDialog();
            return dialog.ButtonResult;
        }
    }
}
