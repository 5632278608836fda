/*
 * Collects a report filter. It checks the start date and unit code, builds an SQL " and ..."
 * fragment from the unit-code prefix and the search grid, then hides itself. It passes the date,
 * project code, filter and a report/grid flag to StartUp.CallGridVouchers. Plain F3 instead opens
 * a browse over table dmtdtt, whose F2, F3 and edit-toolbar handlers set shared static state and
 * open newForm. newForm reads that state and writes LastEditTable back so the browse can reload
 * the edited row. Because the state is static, a new action starts only while currActionTask is
 * None.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

using DalnoLio;
using LorlaNor;
using SmErrorLib;
using SmDefine;
using System.Linq;
using LorlaNor.SM.FrameBrowse;
using System.Data.SqlClient;


namespace ZCCOBCTDTT3
{
    public partial class FrmLoc : SmReport4.FormFilter
    {
        #region --- Thuoc tinh ---
        /// <summary>
        /// Static state shared with newForm: it reads the table names, key column, action and key
        /// value from here, and writes LastEditTable back after a save.
        /// </summary>
        public static FrameBrowse frame_Browse;
        public static string sqlTableUpdateName = "dmtdtt";
        public static string sqlTableName = "dmtdtt";
        public static string sqlTableView = "dmtdtt";
        /// <summary>
        /// May hold several column names separated by ';', matched by position with the
        /// ';'-separated values in currSqlTableKey inside GetRow; here it is the single column
        /// "ten".
        /// </summary>
        public static string SqlTableKey = "ten";
        /// <summary>
        /// None means no browse action is open; Sua and oBrowse_F2 return early while it is
        /// anything else, and newForm sets it back to None when it closes.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static DataRow CommandInfo;
        /// <summary>
        /// Set by newForm after a save and cleared on cancel or Escape; showWindow reloads its
        /// first row into the browse only when it is non-null.
        /// </summary>
        public static DataTable LastEditTable = null;
        #endregion


        #region --- Khởi tạo ---
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);

            base.BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            // The search grid works over v_COBCTDTT2; its generated conditions are appended by
            // GetFilter.
            GridSearch.tableList = "v_COBCTDTT2";
            
        }
        #endregion
        #region --- Methods ---
        /// <summary>
        /// Combo editors always answer true here; every other sender gets the base class's answer.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Starts with " and 1=1" so each later condition can simply be appended with " and ". For
        /// unit code A1 the result is " and 1=1 and ma_dvcs Like 'A1%'"; single quotes typed in the
        /// code are doubled. The grid's first condition is added only when the array exists and its
        /// first entry is non-empty.
        /// </summary>
        public string GetFilter()
        {
            string stringFilter = " and 1=1";
            

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                stringFilter += " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }

            // Must run before reading arrStrFilter so the array reflects the grid's current
            // criteria.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    stringFilter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return stringFilter;
        }

        /// <summary>
        /// Validation stops at the first failing field, shows a message and returns focus there,
        /// leaving the form open; any exception is logged by the catch.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rejects both a value the editor marks invalid and an empty date (DBNull).
                if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!txtMaDVCS.CheckLostFocus())
                {
                    ExMessageBox.Show(1015, StartupBase.SysObj, "Chưa vào mã ĐVCS!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMaDVCS.IsFocus = true;
                    return;
                }

                string m_filter = GetFilter();

                
                this.Hide();
                
                bool isReport = true;
                
                // Template value "1" selects the non-report output (isReport false); any other
                // value keeps the report.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    isReport = false;

                // The project code is trimmed; the date is passed as the editor's raw value.
                StartUp.CallGridVouchers(true,
                               TxtStartDateTime.Value, txtMaDuAn.Text.Trim(),m_filter, isReport);

                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        

        /// <summary>
        /// Shows the project name in the current language: ten_vv when M_LAN is "V", ten_vv2
        /// otherwise; the label is cleared when the lookup found no row.
        /// </summary>
        private void txtMaDuAn_LostFocus(object sender, RoutedEventArgs e)
        {
           if(txtMaDuAn.RowResult!=null)
           {
              if(StartupBase.M_LAN.Equals("V"))
                 lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
              else
                 lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
           }
           else
              lblTenDuAn.Text = "";
        }
        #endregion
        #region - Methods Quan tri -
        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Starts an edit of the browse's active row: its SqlTableKey cell becomes currSqlTableKey,
        /// which GetRow later uses to fetch the row.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None || frame_Browse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = frame_Browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa tài khoản " : "Edit account";
            showWindow();
        }

        /// <summary>
        /// Same as Sua but for View, which opens newForm read-only and skips the reload afterwards.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || frame_Browse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = frame_Browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " : "View ";
            showWindow();
        }

        /// <summary>
        /// Opens newForm modally only if the user has permission for the current action on Menu_Id.
        /// View opens read-only and the other listed actions in edit mode. After the dialog closes,
        /// View returns at once; otherwise the first row of LastEditTable, if newForm left one, is
        /// reloaded into the browse.
        /// </summary>
        private void showWindow()
        {

            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm frmUpdate = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmUpdate.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmUpdate.EnableEditMode(true);
                        break;
                    case ActionTask.Delete:
                        frmUpdate.EnableEditMode(true);
                        break;
                    case ActionTask.AddNew:
                        frmUpdate.EnableEditMode(true);
                        break;
                }
                frmUpdate.ShowDialog();
                if (currActionTask == SmDefine.ActionTask.View)
                    return;
                if (LastEditTable != null && frame_Browse != null)
                    frame_Browse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                // Resetting to None lets the next F2 or F3 start a new action after a refusal.
                ExMessageBox.Show(1830, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable rowData = null;
            SqlCommand command = new SqlCommand();
            try
            {
                string sqlUpdate = "select * from " + sqlTableName + " where ";
                if (currActionTask == SmDefine.ActionTask.AddNew)
                {
                    sqlUpdate = sqlUpdate + "1=0";
                }
                else
                {
                    DataTable TableType = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] lstKeyValue = currSqlTableKey.Split(';');
                    string[] lstKeyName = SqlTableKey.Split(';');
                    for (int i = 0; i < lstKeyName.Count(); i++)
                    {
                        if (i > 0) sqlUpdate += " and";
                        // The field-list row supplies the column's datatype name, which is mapped
                        // to the parameter's SqlDbType.
                        DataRow[] dtrField = TableType.Select("name='" + lstKeyName[i] + "'");
                        sqlUpdate = sqlUpdate + " " + lstKeyName[i] + "=@" + lstKeyName[i];
                        command.Parameters.Add("@" + lstKeyName[i], LordeVik.ListFunc.GetSqlDBType(dtrField[0]["datatype"].ToString())).Value = lstKeyValue[i];
                    }
                }

                command.CommandText = sqlUpdate;
                rowData = StartupBase.SysObj.ExcuteReader(command).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return rowData;
        }
        #endregion

        /// <summary>
        /// Only F3 with no modifiers opens the browse; each press builds a new FrameBrowse and
        /// replaces the static frame_Browse that Sua, oBrowse_F2 and showWindow read.
        /// </summary>
        private void frmCOBCTDTT2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None&&e.Key == Key.F3)
            {
                   
                frame_Browse = new FrameBrowse(StartupBase.SysObj, sqlTableName);
                frame_Browse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? "Điều chỉnh các tài khoản ghi Nợ/Có cần in ra" : "Điều chỉnh các tài khoản ghi Nợ/Có cần in ra");
                LorlaNor.SysFunc.LoadIcon(frame_Browse.frmBrw);
                frame_Browse.F2 += oBrowse_F2;
                frame_Browse.F3 += oBrowse_F3;
                frame_Browse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                frame_Browse.frmBrw.ShowInTaskbar = true;
                frame_Browse.frmBrw.LanguageID = "ZCCOBCTDTT3_3";
                // Modal: returns only when the browse window is closed.
                frame_Browse.ShowDialog();
                
            }
        }
    }
}
