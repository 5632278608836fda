/*
 * Runs a screen for per-asset depreciation allocation coefficients. Run first shows the FrmLoc
 * filter dialog and reads a year, a period and three codes from it. It binds them to the stored
 * procedure named in CommandInfo, whose first two result sets fill a master grid and a detail grid
 * in FormBrowse2. The toolbar buttons and the F2/F3/F4/F8 events share static state:
 * currActionTask lets only one action start at a time, and ValueKey holds the active record's
 * "so_the_ts;ma_bpts" key, which GetRow turns into a query. After an add, edit, copy or delete,
 * the cmd built in Run is run again to reload both grids, so Run must have completed first.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using JalroTra;

namespace FAHSPBTS
{
    /// <summary>
    /// Plugs into the host startup sequence through the Run override; the static members are shared
    /// with the other forms of this screen.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Menu command row loaded in Run; the columns read are bar, bar2, store_proc, VBrowse1 and
        /// EBrowse1.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Passed by Xoa to deleteRowByKey, which hands it to GetRow to find the row to delete.
        /// </summary>
        public static string sqlTableName = "hspbts";
        public static string sqlTableView = "hspbts";
        /// <summary>
        /// Display name of the screen, used in window titles and permission messages.
        /// </summary>
        public static string TableName;
        public static String ma_ts;
        public static String ma_bpts;
        public static String ma_dvcs;
        public static int nam, ky;
        /// <summary>
        /// Built once in Run and run again unchanged after each save or delete, so refreshed grids
        /// keep the original filter values.
        /// </summary>
        private SqlCommand cmd;
        /// <summary>
        /// First result set of the list procedure, shown in the master grid.
        /// </summary>
        public static DataTable tbMain;
        /// <summary>
        /// Second result set of the list procedure, shown in the detail grid.
        /// </summary>
        public static DataTable tbDetail;

        /// <summary>
        /// Key values joined by ';' in the same order as SqlTableKey; GetRow splits both strings
        /// and pairs them by position, so "TS01;BP1" gives so_the_ts = "TS01" and ma_bpts = "BP1".
        /// </summary>
        public static string ValueKey = "";
         /// <summary>
         /// Key column names, in the order ValueKey must follow.
         /// </summary>
         public static string SqlTableKey = "so_the_ts;ma_bpts";
        public static FormBrowse2 oBrowse;
        /// <summary>
        /// Guard for the action handlers: each of them returns at once unless this is None, and it
        /// is set to the chosen action before the permission check runs.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// showWindow reloads the grids only when this is non-null; it is not assigned in this
        /// class.
        /// </summary>
        public static DataTable LastEditTable = null;

        /// <summary>
        /// Sets up the whole screen and blocks until the browse window closes, then shuts the
        /// application down; any exception during setup is logged by the outer catch.
        /// </summary>
        public override void Run()
        {
        Namespace = "FAHSPBTS";
            try
            {
                // Language "V" selects the Vietnamese name and any other value selects the English
                // one; the result is passed through Cat_Dau before being stored.
                FAHSPBTS.StartUp.TableName = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "khai báo hệ số phân bổ khấu hao TSCĐ" : "FA depreciate allocation coefficient by acct. definition");
                FAHSPBTS.StartUp.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);


             // If the filter dialog closes without isok being set, the application shuts down and
             // nothing is queried.
             FrmLoc frm_loc = new FrmLoc();
               frm_loc.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V")?FAHSPBTS.StartUp.CommandInfo["bar"].ToString():FAHSPBTS.StartUp.CommandInfo["bar2"].ToString());
           frm_loc.ShowDialog();
                if (!frm_loc.isok)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                // Both values are converted to 16-bit first, so a year or period outside the Int16
                // range throws and ends setup through the outer catch.
                nam = Convert.ToInt16(frm_loc.txtNam.Value);
                ky =Convert.ToInt16(frm_loc.txtTuKy.Value);
                ma_ts=frm_loc.txtMa_ts.Text.Trim();
                ma_bpts=frm_loc.txtMa_bpts.Text.Trim();
                ma_dvcs=frm_loc.txtMa_dvcs.Text.Trim();

                // The procedure name comes from the menu row, so the same code serves whatever
                // procedure that row names.
                cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;

                   cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                 cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                cmd.Parameters.Add("@ma_ts", SqlDbType.VarChar).Value = ma_ts;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                  cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;


                // The procedure must return at least two result sets; indexing Tables[1] throws
                // otherwise.
                DataSet ds = JalroTra.Sql.ExcuteReader(cmd);

                tbMain = ds.Tables[0];
                tbDetail = ds.Tables[1];

               

                // The browse setting is split on '|' into a title and a layout file; "E" uses
                // EBrowse1 and any other language uses VBrowse1, and fewer than two parts throws.
                string[] sInfos = CommandInfo["VBrowse1"].ToString().Trim().Split(new char[] { '|' });
                if (M_LAN == "E")
                    sInfos = CommandInfo["EBrowse1"].ToString().Trim().Split(new char[] { '|' });

                string titleTemp = sInfos[0];
                string layoutFile = sInfos[1];

                // The key string given here matches SqlTableKey, so the browse identifies rows by
                // the same two columns as GetRow.
                oBrowse = new FormBrowse2(SysObj, tbMain.DefaultView, tbDetail.DefaultView,  titleTemp, "" + layoutFile, "so_the_ts;ma_bpts");
            
           oBrowse.frmBrw.Title =LorlaNor.SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V")?FAHSPBTS.StartUp.CommandInfo["bar"].ToString():FAHSPBTS.StartUp.CommandInfo["bar2"].ToString());
               
             
                // The function-key events call the same routines as the toolbar buttons, so both
                // paths pass through the same currActionTask guard.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.F8 += oBrowse_F8;


                (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = System.Windows.Visibility.Collapsed;


        // Tạo ra các button mới thêm vào
                ToolBarButton btnMoi = new ToolBarButton();
                // The tooltip only shows the shortcut; the F4 key itself arrives through the F4
                // event wired above.
                btnMoi.Text = "Mới" ;
                btnMoi.Name = "btnMoi";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = "Images\\AddNew.png";
                btnMoi.BorderBrush = null;
                btnMoi.Click += new RoutedEventHandler(btnMoi_Click);

        ToolBarButton btnCopy = new ToolBarButton();
                btnCopy.Text ="Copy";
                btnCopy.Name = "btnCopy";
                btnCopy.ToolTip = "Ctrl + F4";
                btnCopy.ImagePath = "Images\\Copy.png";
                btnCopy.BorderBrush = null;
                btnCopy.Click += new RoutedEventHandler(btnCopy_Click);

                ToolBarButton btnSua = new ToolBarButton();
                btnSua.Text = "Sửa" ;
                btnSua.Name = "btnSua";
                btnSua.ToolTip = "F3";
                btnSua.ImagePath = "Images\\Edit.png";
                btnSua.BorderBrush = null;
                btnSua.Click += new RoutedEventHandler(btnSua_Click);

                ToolBarButton btnXem = new ToolBarButton();
                btnXem.Text = "Xem";
                btnXem.Name = "btnXem";
                btnXem.ToolTip = "F2";
                btnXem.ImagePath = "Images\\View.png";
                btnXem.BorderBrush = null;
                btnXem.Click += new RoutedEventHandler(btnXem_Click);

                ToolBarButton btnXoa = new ToolBarButton();
                btnXoa.Text = "Xóa";
                btnXoa.Name = "btnXoa";
                btnXoa.ToolTip = "F8";
                btnXoa.ImagePath = "Images\\Delete.png";
                btnXoa.BorderBrush = null;
                btnXoa.Click += new RoutedEventHandler(btnXoa_Click);

              
         //Them cac toolbutton vào toolbar
                ToolBar tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                // If the tbReport toolbar is not found, the new buttons are silently left out.
                if (tbReport != null)
                {
                    // Inserting at 0 to 4 places the new buttons ahead of any existing items, in
                    // the order Mới, Sửa, Copy, Xem, Xóa.
                    tbReport.Items.Insert(0, btnMoi);
                    tbReport.Items.Insert(1, btnSua);
                    tbReport.Items.Insert(2, btnCopy);
                    tbReport.Items.Insert(3, btnXem);
                    tbReport.Items.Insert(4, btnXoa);
                }
                oBrowse.frmBrw.LanguageID = "FAHSPBTS_1";
               // Modal call: Shutdown below runs only after the user closes the browse window.
               oBrowse.ShowDialog();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+F4 starts a copy in the same way as the Copy button, but it leaves ValueKey as it
        /// was; the event is marked handled so the key goes no further.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                    return;
                currActionTask = ActionTask.Copy;
                
                bool IsDataRecord = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;
 

                titleWindow = FAHSPBTS.StartUp.M_LAN.Equals("V") ? "Thêm " + FAHSPBTS.StartUp.TableName : "Add new " + FAHSPBTS.StartUp.TableName;
                showWindow();

                e.Handled = true;
            }
        }

        /// <summary>
        /// A copy needs an active record; its key is stored so the edit form can load it, and the
        /// window gets the "add" title.
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Copy;
        bool IsDataRecord = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;
          
			   
			   ValueKey = oBrowse.ActiveRecord.Cells["so_the_ts"].Value.ToString().Trim()
+ ";" + oBrowse.ActiveRecord.Cells["ma_bpts"].Value.ToString().Trim();
                titleWindow = FAHSPBTS.StartUp.M_LAN.Equals("V") ? "Thêm " + FAHSPBTS.StartUp.TableName : "Add new " + FAHSPBTS.StartUp.TableName;
                showWindow();
        }

        /// <summary>
        /// The Sua routine repeats the null check and also checks currActionTask.
        /// </summary>
        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;
            Sua();
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            // oBrowse_F2 does not use its EventArgs, so passing null is accepted.
            oBrowse_F2(sender, null);
        }

        private void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            Them();
        }

        private void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            Xoa();
        }

        /// <summary>
        /// Opens the active record read-only; showWindow returns right after the form closes, with
        /// no grid refresh.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.View;

           ValueKey = oBrowse.ActiveRecord.Cells["so_the_ts"].Value.ToString().Trim()
+ ";" + oBrowse.ActiveRecord.Cells["ma_bpts"].Value.ToString().Trim();

            titleWindow = FAHSPBTS.StartUp.M_LAN.Equals("V") ? "Xem thông tin " + FAHSPBTS.StartUp.TableName : "View " + FAHSPBTS.StartUp.TableName + " information ";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edits are allowed only for rows whose ma_dvcs equals the code chosen in the filter; for
        /// example, filter "A" and row "B" shows message 1023 and currActionTask stays None.
        /// </summary>
        private void Sua()
        {
            if (StartUp.currActionTask != ActionTask.None ||
                oBrowse.ActiveRecord == null)
                return;

            DataRecord dr = oBrowse.ActiveRecord;

            if (dr.Cells["ma_dvcs"].Value.ToString().Trim() != ma_dvcs)
            {
                ExMessageBox.Show(1023, SysObj, "Không thể sửa số liệu của đơn vị cơ sở khác", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            // Set before showWindow because the permission check reads the current action.
            StartUp.currActionTask = ActionTask.Edit;

           ValueKey = oBrowse.ActiveRecord.Cells["so_the_ts"].Value.ToString().Trim()
+ ";" + oBrowse.ActiveRecord.Cells["ma_bpts"].Value.ToString().Trim();

            StartUp.titleWindow = StartUp.M_LAN.Equals("V") ? "Sửa thông tin " + FAHSPBTS.StartUp.TableName : "Edit " + FAHSPBTS.StartUp.TableName + " information ";
            showWindow();
          
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Adding needs no active record, unlike the other actions.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
        bool IsDataRecord = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord;
            
            
   
           


            // Produces ";", which keeps two empty key parts; GetRow ignores the key for Add and
            // queries "1=0" instead.
            ValueKey = string.Empty+';'+string.Empty;
            titleWindow = FAHSPBTS.StartUp.M_LAN.Equals("V") ? "Thêm " + FAHSPBTS.StartUp.TableName : "Add " + FAHSPBTS.StartUp.TableName;
            showWindow();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Deletes the active record after a permission check and a Yes/No prompt, then reloads
        /// both grids and selects a nearby row.
        /// </summary>
        private void Xoa()
        {
            if (StartUp.currActionTask != ActionTask.None 
            || oBrowse.ActiveRecord == null)
                return;
            // Set before CheckPermission, which receives the current action to decide what rights
            // apply.
            StartUp.currActionTask = ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(StartUp.SysObj, StartUp.currActionTask, StartUp.Menu_Id))
            {
                try
                {
                       if (
                       ExMessageBox.Show(75, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo,
                                            MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                        ValueKey = oBrowse.ActiveRecord.Cells["so_the_ts"].Value.ToString().Trim()
+ ";" + oBrowse.ActiveRecord.Cells["ma_bpts"].Value.ToString().Trim();
                        // The row is first read back by key through GetRow, then deleted by that
                        // key.
                        deleteRowByKey(sqlTableName);
                           // Read while the grid still shows the old data, so it is the position
                           // the deleted row had.
                           int index = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
                            // Reruns the list procedure with the filter values from Run; the
                            // copies are bound to the grids.
                            DataSet ds1 = JalroTra.Sql.ExcuteReader(cmd);
                        DataTable oData = ds1.Tables[0].Copy();
                        DataTable oData1 = ds1.Tables[1].Copy();

                        oBrowse.frmBrw.oBrowse.DataSource = oData.DefaultView;
                        oBrowse.frmBrw.oBrowseCt.DataSource = oData1.DefaultView;
                          
                        // Deferred to Background priority so the grid has taken in the new data
                        // source before a record is selected. With more records than the old
                        // index, the row before it is chosen, e.g. deleting index 3 selects index
                        // 2, and index 0 stays 0. Otherwise the last record is chosen, and a
                        // second deferred pass selects the last record again if the chosen one has
                        // VisibleIndex -1.
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            new Action(() =>
                            {
                                if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > index)
                                {
                                    oBrowse.frmBrw.oBrowse.ActiveRecord =
                                        oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords()
                                            .ElementAt(Math.Max(index - 1, 0));
                                }
                                else
                                {
                                    oBrowse.frmBrw.oBrowse.ActiveRecord =
                                        oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(() =>
                                        {
                                            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null &&
                                                oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                                oBrowse.frmBrw.oBrowse.ActiveRecord =
                                                    oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords()
                                                        .LastOrDefault();
                                        }));
                                }
                            }));
                      

                    }



                    
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here; other exceptions leave the method before
                    // currActionTask is reset.
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(85, SysObj, "Không có quyền xóa [" + StartUp.TableName + "]!",
                 "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Reached after a denial, a No answer or a successful delete, so the next action can
            // start.
            StartUp.currActionTask = ActionTask.None;
        }
        
        /// <summary>
        /// Deletes only when GetRow found at least one row, and only by the key values of the first
        /// row found.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dataTable = GetRow(tableName);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey("hspbts", "so_the_ts;ma_bpts", dataTable.Rows[0], StartUp.SysObj);
            }
        }

        /// <summary>
        /// Checks permission for currActionTask, opens newForm in the matching mode, and after a
        /// save reloads the grids and selects the saved row.
        /// </summary>
        private void showWindow()
        {
            
         if (LorlaNor.SysFunc.CheckPermission(StartUp.SysObj, StartUp.currActionTask, StartUp.Menu_Id))
            {
                newForm frmNew = new newForm();

                // View opens the form read-only; Edit, Copy and Add open it editable; other values
                // leave the mode unset.
                switch (currActionTask)
                {
                    case ActionTask.View : 
                    frmNew.EnableEditMode(false);break;
                            
                    case ActionTask.Edit: 
                    frmNew.EnableEditMode(true);
                    break;

                    case ActionTask.Copy:
                    frmNew.EnableEditMode(true);
                    break;
               
                    case ActionTask.Add:
                    frmNew.EnableEditMode(true);
                    break;


                }

                frmNew.ShowDialog();

                // A view ends here, without a reload and without refocusing the browse.
                if (currActionTask == ActionTask.View)
                    return;

                // Reloads only when the form was not cancelled and LastEditTable has been set.
                if (!frmNew.IsCancel && StartUp.LastEditTable != null && oBrowse != null)
                {
                    DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
                    DataTable oData = ds.Tables[0];
                    DataTable oData1 =  ds.Tables[1];

                    oBrowse.frmBrw.oBrowse.DataSource = oData.DefaultView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = oData1.DefaultView;
                    if (oData.DefaultView.Count > 0)
                    {
                        int index = 0;
                        // Finds the row whose ma_bpts and so_the_ts match the form's text boxes;
                        // if none matches, index stays 0 and the first record is selected.
                        for (int i = 0; i < oData.DefaultView.Count; i++)
                        {
                            if (frmNew.txtma_bpts.Text.Trim().ToString().Equals(oData.DefaultView[i]["ma_bpts"].ToString().Trim() ) 
                            && frmNew.txtma_ts.Text.Trim().ToString().Equals(oData.DefaultView[i]["so_the_ts"].ToString().Trim() ) )
                            {
                                index = i;
                                break;
                             
                            }
                        }

                        // Deferred so the grid has built its records from the new data source; a
                        // record that is not a DataRecord makes the cast yield null.
                        oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                           new Action(() =>
                           {
                               oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;

                           }));
                    }
                }

                oBrowse.frmBrw.Focus();
            }
            else
            {
                // On denial the title is shown in lower case in the message and the action guard
                // is cleared.
                ExMessageBox.Show(95, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                 "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dataTable = null;
            SqlCommand cmd = new SqlCommand();
            

            try
            {
                string commandText = "select * from " + sqlTableName + " where ";
                if (StartUp.currActionTask == ActionTask.Add)
                {
                    commandText += "1=0"; 
                }
                else
                {
                    DataTable tableFieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] valArray = ValueKey.Split(new char[] { ';' });
                    string[] numArray = SqlTableKey.Split(new char[] { ';' });
                    for (int index = 0; index < numArray.Count(); ++index)
                    {
                        if (index > 0)
                            commandText += " and";
                        // Each key column must appear in the table's field list, since its first
                        // match supplies the parameter's SQL type; with no match the indexing
                        // below throws.
                        DataRow[] dataRowArray = tableFieldList.Select("name='" + numArray[index] + "'");
                        commandText = commandText + " " + numArray[index] + "=@" + numArray[index];
                        // ValueKey must have at least as many parts as SqlTableKey, or
                        // valArray[index] throws.
                        cmd.Parameters.Add("@" + numArray[index], ListFunc.GetSqlDBType(dataRowArray[0]["datatype"].ToString())).Value = (object)valArray[index];
                    }
                }
                cmd.CommandText = commandText;
                dataTable = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dataTable;
        }
         /// <summary>
         /// Same lookup as GetRow with fixed columns ma_bpts and so_the_ts as VarChar; null
         /// arguments become empty strings, and Add yields an empty table.
         /// </summary>
         public static DataTable Getbphtct(string ma_bp,string so_the_ts)
        {
            DataTable dataTable = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string commandText = "select * FROM hspbts where ";
                
                if (StartUp.currActionTask == ActionTask.Add)
                {

                    commandText += "1=0";
                }
                else
                {
                    commandText += "ma_bpts" + " = @ma_bpts" + "  AND " + "so_the_ts" + " = @so_the_ts";
                    cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bp ?? string.Empty;
                    cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts ?? string.Empty;
                }
                cmd.CommandText = commandText;
                dataTable = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
                       return dataTable;
        }

    }
}
