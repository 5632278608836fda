/*
 * Edit dialog for one row of StartUp's table, opened by StartUp.showWindow after the static
 * action, key and title are set. On load it reads the row through StartUp.GetRow into
 * newDataTable, which the grid binds to. OK validates the row, stamps the user and time, writes it
 * by insert or update, and publishes it as StartUp.LastEditRow. Closing without saving leaves
 * currActionTask set, so the Closed handler calls RollbackMadm before resetting it to None.
 */
using System;
using System.Data;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using System.Data.SqlClient;
using JalroTra;
using LordeVik;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;


namespace ARNHTHUE
{
   /// <summary>
   /// Interaction logic for newForm.xaml
   /// </summary>
   public partial class newForm : FormList
   {
      /// <summary>
      /// Holds the edit flag the XAML binds to; it is looked up in the constructor because
      /// showWindow calls EnableEditMode right after construction.
      /// </summary>
      private EditModeBindingObject FormInEditMode;
      private DataTable newDataTable = new DataTable();
      /// <summary>
      /// Copy of the row as loaded for Edit, passed to updateRowInDatabaseByKey as the old values.
      /// </summary>
      private DataTable OldRow = null;
      /// <summary>
      /// Field list of sqlTableName, read once and used for the input lengths.
      /// </summary>
      private DataTable TableFields = null;
      public newForm()
      {
         InitializeComponent();

         BindingSysObj = StartupBase.SysObj;
         DisplayLanguage = StartupBase.M_LAN;

         LorlaNor.SysFunc.LoadIcon(this);
         FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
         if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 0; // was ConfirmGridView.myButtonType.OkCancel (OK + Cancel)

         TableFields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
      }

      private void LoadForm()
      {
         // Input lengths follow the database column lengths; stt gets a mask built from its
         // length, so a length of 5 gives {double:5.0}.
         txtma_thue.MaxLength = ListFunc.GetLengthColumn(TableFields, "ma_nh");
         txtten_thue.MaxLength = ListFunc.GetLengthColumn(TableFields, "ten_nh");
         txtten_thue2.MaxLength=ListFunc.GetLengthColumn(TableFields, "ten_nh2");

         txtstt.Mask = "{double:" + ListFunc.GetLengthColumn(TableFields, "stt") + ".0}";
         this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
      }


      private void newForm_Loaded(object sender, RoutedEventArgs e)
      {

         LoadForm();
         switch (StartUp.currActionTask)
         {
            case ActionTask.Edit:
               try
               {

                  // Edit reads from the view sqlTableView and keeps a copy in OldRow only when a
                  // row was found.
                  newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                  if (newDataTable.Rows.Count > 0)
                  {
                     OldRow = newDataTable.Copy();
                  }
                  txtstt.Focus();

               }
               catch (Exception ex)
               {
                  ErrorLog.CatchMessage(ex);
               }
               break;

            case ActionTask.View:
               try
               {
                  // View clears LastEditRow so showWindow does not reload the grid afterwards.
                  StartUp.LastEditRow = null;
                  newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                  ConfirmGV.ButtonType = 0; // was ConfirmGridView.myButtonType.OkCancel (OK + Cancel)
               }
               catch (Exception ex)
               {
                  ErrorLog.CatchMessage(ex);
               }
               break;

            case ActionTask.Add:
            case ActionTask.Copy:
               try
               {
                  // Copy reads the selected row; Add ("1=0") gets the columns only and adds one empty row.
                  newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                  // Copy already holds the loaded row, which is inserted as a new one when saved.
                  if (StartUp.currActionTask == ActionTask.Add) newDataTable.Rows.Add(newDataTable.NewRow());
               }
               catch (Exception ex)
               {
                  ErrorLog.CatchMessage(ex);
               }
               break;

            default:
               break;

         }


         // The bound controls edit newDataTable's first row directly, and saveNewForm writes that
         // row.
         gridMain.DataContext = newDataTable;


      }

      public void EnableEditMode(bool isEditMode)
      {
         FormInEditMode.IsEditMode = isEditMode;
      }

      private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
      {
         if (StartUp.currActionTask == ActionTask.View)
         {
            Close();
            return;
         }

         // A blank stt becomes 0 before validation and save.
         if (txtstt.Text.Trim() == "") txtstt.Value = 0;
         if (CheckValid())
         {
            saveNewForm();
            // Setting None before Close keeps FormList_Closed from rolling back after a successful
            // save.
            StartUp.currActionTask = ActionTask.None;
            Close();

         }
      }

      private void saveNewForm()
      {
         StartUp.LastEditRow = null;
         if (StartUp.currActionTask == ActionTask.View) return;

         // AcceptChanges runs first, so the edited values become the row's current, unchanged
         // values before the stamps are added.
         newDataTable.AcceptChanges();
         int user_id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
         string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

         if (newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

         // Edit stamps only date, time (for example 14:05:09), user_id and user_name; Add and Copy
         // also set date0, time0, user_id0 and user_name0 and insert the row.
         if (StartUp.currActionTask == ActionTask.Edit)
         {
            newDataTable.Rows[0]["date"] = DateTime.Now;
            newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = user_id;
            newDataTable.Rows[0]["user_name"] = user_name;
            if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
         }
         else
         {
            newDataTable.Rows[0]["date"] = DateTime.Now;
            newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id"] = user_id;
            newDataTable.Rows[0]["user_name"] = user_name;

            newDataTable.Rows[0]["date0"] = DateTime.Now;
            newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
            newDataTable.Rows[0]["user_id0"] = user_id;
            newDataTable.Rows[0]["user_name0"] = user_name;

            ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
         }

         // Publishes the saved row for showWindow's grid reload and Extend_oBrowse_Command's
         // result.
         StartUp.LastEditRow = newDataTable.Select()[0];
      }

      private bool CheckValid()
      {
         bool ret = true;

         // Only the name is required; when it is empty, the first tab is shown and focus moves to
         // the name box.
         if (txtten_thue.Text.Trim() == string.Empty && ret)
         {
            TabInfor.SelectedIndex = 0;
            ExMessageBox.Show(2420, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            txtten_thue.Focus();
            ret = false;
         }

         return ret;
      }



      private void txtstt_LostFocus(object sender, RoutedEventArgs e)
      {
         if (txtstt.Text.Trim() == "") txtstt.Value = 0;
      }

      private void FormList_Closed(object sender, EventArgs e)
      {
         // A currActionTask still not None means the dialog closed without a successful save, so
         // RollbackMadm runs for the table.
         if ((StartUp.currActionTask != ActionTask.None)) LorlaNor.SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);

         StartUp.currActionTask = ActionTask.None;
      }

      private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
      {
         // Rolls back, clears LastEditRow so no reload happens, and closes; FormList_Closed then
         // runs as well.
         LorlaNor.SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
         StartUp.LastEditRow = null;
         Close();
      }

      private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
      {
         // Escape without modifiers closes without saving; clearing LastEditRow stops the grid
         // reload, and FormList_Closed does the rollback.
         if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
         {
            StartUp.LastEditRow = null;
            Close();
         }
      }

      /// <summary>
      /// Selects the whole stt text on focus, so typing replaces it.
      /// </summary>
      private void txtstt_GotFocus(object sender, RoutedEventArgs e)
      {
         (sender as XamMaskedEditor).SelectAll();
      }



    }
}
