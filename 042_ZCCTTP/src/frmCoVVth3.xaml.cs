/*
 * This form gathers report filters: a date range, txtma_vv, txtMaDVCS, the advanced grid filter
 * and a report template read from dmmaubc. On OK it validates them, stores the dates and the
 * txtma_vv lookup names in the first row of StartUp.dtInfo, hides itself and passes WHERE-clause
 * fragments to StartUp.CallReport. It also owns a NorvaVia4.Manager for "CTTP" templates. Its
 * insert and delete events run stored procedures that copy or delete a template's rows, and its
 * show-detail event opens a FormBrowse1 grid of those rows. In that grid, keys and toolbar
 * commands route to EditMau and DelMau, which edit a one-row copy in a ZCCT_TPF3 dialog, save it
 * to the database and mirror the result back into the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse1;
using SmReport4;

namespace ZCCT_TP
{
  public partial class FrmCOVVTH3 : FormFilter
  {
    /// <summary>
    /// Static, and set only in Manager_CommandMauShowDetail for the length of its modal ShowDialog,
    /// after which it is nulled. EditMau and DelMau dereference it, and their handlers are
    /// subscribed only during that window.
    /// </summary>
    private static FormBrowse1 oBrowseF3;
    private NorvaVia4.Manager manager;
    /// <summary>
    /// Passed to StartUp.CallReport on every OK; nothing in this class changes it after
    /// initialization.
    /// </summary>
    public bool isFirstLoad = true;

    public FrmCOVVTH3()
    {
      InitializeComponent();
      // In the designer the constructor stops here, so no StartUp data is read and no template
      // query runs.
      if (DesignerProperties.GetIsInDesignMode(this)) return;
      // For Loai "1" the txtma_vv box may be neither empty nor wrong; CheckValid repeats both
      // rules with its own messages.
      if (StartUp.Loai == "1")
      {
        txtma_vv.AllowEmty = false;
        txtma_vv.AllowWrong = false;
      }

      // Templates are loaded before the manager exists, so cboChon_mau already has a selection
      // when the form first shows.
      LoadReportTemplate();

      manager = new NorvaVia4.Manager("CTTP");
      manager.CommandMauInserted += Manager_CommandMauInsert;
      manager.CommandMauModified += Manager_CommandMauModify;
      manager.CommandMauDeleted += Manager_CommandMauDeleted;
      manager.CommandMauShowDetail += Manager_CommandMauShowDetail;
    }

    // ================= FORM EVENTS =================

    private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
    {
      // Each StartUp.Loai value gets a distinct filter ID, e.g. Loai "1" gives "ZCCT_TP_1".
      GridSearch.filterID = $"ZCCT_TP_{StartUp.Loai}";
      GridSearch.tableList = StartUp.TableList;
      txtngay_ct1.Focus();
    }

    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
    {
      // A failed check has already shown its message and focused the offending control, so the
      // handler just returns.
      if (!CheckValid()) return;


      // Only an element of exactly type TextBoxAutoComplete matches, not a subclass. Its parent
      // control's lost-focus check runs now, and a false result stops the report.
      if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
      {
        var ctrl = Keyboard.FocusedElement as TextBoxAutoComplete;
        if (ctrl.ParentControl != null)
          if (!ctrl.ParentControl.CheckLostFocus())
            return;
      }

      // This fills GridSearch.arrStrFilter, which GetAdvStringCondition reads below, and the
      // grid's pending edit is then accepted.
      GridSearch._GenerateSQLString();
      GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);


      // The time part is dropped and the dates are stored as culture-dependent short date strings.
      StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(txtngay_ct1.Value).Date.ToShortDateString();
      StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(txtngay_ct2.Value).Date.ToShortDateString();

      // Names are copied only when a lookup row exists. If RowResult is null, SearchInit is tried
      // once. If it is still null, the ma_vv, ten_vv and ten_vv2 cells keep their previous values.
      if (!string.IsNullOrEmpty(txtma_vv.Text.Trim()))
      {
        if (txtma_vv.RowResult != null)
        {
          StartUp.dtInfo.Rows[0]["ma_vv"] = txtma_vv.Text.Trim();
          StartUp.dtInfo.Rows[0]["ten_vv"] = txtma_vv.RowResult["ten_vv"].ToString().Trim();
          StartUp.dtInfo.Rows[0]["ten_vv2"] = txtma_vv.RowResult["ten_vv2"].ToString().Trim();
        }
        else
        {
          txtma_vv.SearchInit();
          if (txtma_vv.RowResult != null)
          {
            StartUp.dtInfo.Rows[0]["ma_vv"] = txtma_vv.Text.Trim();
            StartUp.dtInfo.Rows[0]["ten_vv"] = txtma_vv.RowResult["ten_vv"].ToString().Trim();
            StartUp.dtInfo.Rows[0]["ten_vv2"] = txtma_vv.RowResult["ten_vv2"].ToString().Trim();
          }
        }
      }

      // These three report settings come from the template row selected in cboChon_mau.
      StartUp.DecisionCode = ((DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();
      StartUp.BankReportCode = ((DataRowView)cboChon_mau.SelectedItem).Row["nh_bc"].ToString();
      StartUp.File_maubc = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString().Trim();

      // Hide, not Close, keeps this form and its field values alive while the report runs.
      Hide();
      StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetStringCondition(),
                         GetAdvStringCondition(), Convert.ToInt16(cbmau_bc.Value), txtma_vv);
    }

    private void gridMain_OnCancel(object sender, RoutedEventArgs e) => Close();

    private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
    {
      // The label shows ten_vv when M_LAN is "V" and ten_vv2 otherwise, and is blank when no
      // lookup row was found.
      tblten_vv.Text = txtma_vv.RowResult == null
                         ? ""
                         : StartupBase.M_LAN == "V" ? txtma_vv.RowResult["ten_vv"].ToString()
                             : txtma_vv.RowResult["ten_vv2"].ToString();
    }

    // ================= CONDITIONS =================

    public string GetStringCondition()
    {
      // The " 1=1 " seed lets each filter append " AND …". Filters are prefix matches with single
      // quotes doubled, e.g. txtma_vv "A'B" and an empty txtMaDVCS give " 1=1  AND ma_vv like
      // 'A''B%'". The emptiness test uses the untrimmed text, so a value of only spaces adds like
      // '%'.
      string str = " 1=1 ";
      if (!string.IsNullOrEmpty(txtma_vv.Text)) str += " AND ma_vv like '" + txtma_vv.Text.Trim().Replace("'", "''") + "%'";
      if (!string.IsNullOrEmpty(txtMaDVCS.Text)) str += " AND ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
      return str;
    }

    /// <summary>
    /// Only the first entry of GridSearch.arrStrFilter is used; when it is null or empty the result
    /// is just " 1 = 1 ".
    /// </summary>
    public string GetAdvStringCondition()
    {
      string str = " 1 = 1 ";
      if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) str += " AND " + GridSearch.arrStrFilter[0];
      return str;
    }

    /// <summary>
    /// The checks run in a fixed order, and each is guarded by valid, so only the first failure
    /// shows a message and moves focus.
    /// </summary>
    private bool CheckValid()
    {
      var valid = true;
      if (valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
      {
        ExMessageBox.Show(4265, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
        valid = false;
        txtngay_ct1.Focus();
      }

      if (valid && !txtngay_ct1.IsValueValid)
      {
        ExMessageBox.Show(4270, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
        valid = false;
        txtngay_ct1.Focus();
        txtngay_ct1.SelectAll();
      }

      if (valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
      {
        ExMessageBox.Show(4280, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
        valid = false;
        txtngay_ct2.Focus();
      }

      if (valid && !txtngay_ct2.IsValueValid)
      {
        ExMessageBox.Show(4285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
        valid = false;
        txtngay_ct2.Focus();
        txtngay_ct2.SelectAll();
      }

      // The casts rely on both values having passed the null and IsValueValid checks above; a
      // start date after the end date fails here.
      if (valid && (DateTime) txtngay_ct1.Value > (DateTime) txtngay_ct2.Value)
      {
        ExMessageBox.Show(4290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
        valid = false;
        txtngay_ct1.Focus();
        txtngay_ct1.SelectAll();
      }

      // Both Loai "1" rules run only after the date checks pass; the lookup check at the next step
      // is called only when the box is non-empty.
      if (StartUp.Loai == "1" & valid && string.IsNullOrEmpty(txtma_vv.Text.Trim()))
      {
        ExMessageBox.Show(3090, StartupBase.SysObj, "Chưa vào dự án!");
        valid = false;
        txtma_vv.IsFocus = true;
      }

      if (StartUp.Loai == "1" & valid && !txtma_vv.CheckLostFocus())
      {
        ExMessageBox.Show(3095, StartupBase.SysObj, "Mã dự án không hợp lệ!");
        valid = false;
        txtma_vv.IsFocus = true;
      }

      return valid;
    }

    // ================= REPORT TEMPLATE =================

    private void btnTaoMau_Click(object sender, RoutedEventArgs e)
    {
      // The combo is rebuilt from dmmaubc after manager.Show returns, so template changes made by
      // then appear in it.
      manager.Show();
      LoadReportTemplate();
    }

    private void LoadReportTemplate()
    {
      // Only the part of DecisionTemplateCode before the first ';' is matched. Templates whose
      // mau_ttqd is null or empty are listed regardless, ordered by [order].
      var arr_mau_qd = StartUp.DecisionTemplateCode.Split(';');
      var strSQL = "SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] " +
                   "FROM dmmaubc " +
                   "WHERE ma_maubc = 'CTTP' AND (ISNULL(mau_ttqd, '') = '' OR mau_ttqd = @Mau_ttqd) " +
                   "ORDER BY [order]";
      var cmd = new SqlCommand(strSQL);
      cmd.Parameters.Add("@Mau_ttqd", SqlDbType.VarChar).Value = arr_mau_qd[0];
      var ds = Sql.ExcuteReader(cmd);
      // When the query returns no table, the combo keeps its current items and selection.
      if (ds.Tables.Count == 0) return;

      // The selection is cleared before ItemsSource is swapped and then defaults to the first row.
      // The loop moves it to each row whose default is "1", so with several such rows the last one
      // wins.
      cboChon_mau.SelectedIndex = -1;
      cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
      cboChon_mau.DisplayMemberPath = IsVie ? "ten_maubc" : "ten_maubc2";
      cboChon_mau.SelectedIndex = 0;
      for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
        if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1") cboChon_mau.SelectedIndex = i;
    }

    // ================= BROWSE =================

    private void Manager_CommandMauShowDetail(object sender, EventArgs e)
    {
      // The procedure name is built from StartUp.CommandInfo: if store_proc is X, this runs "Exec
      // X_F3" with the template's file_maubc, and the rows are shown sorted by stt.
      var eArg = e as NorvaVia4.MauEventArgs;
      string strName = eArg.Data["ten_maubc"].ToString().Trim();
      string strFile = eArg.Data["file_maubc"].ToString().Trim();

      string store = StartUp.CommandInfo["store_proc"].ToString();
      store = string.Format("Exec {0}_F3 @Mau_bc", store);
      var cmd = new SqlCommand(store);
      cmd.Parameters.Add("@Mau_bc", SqlDbType.VarChar).Value = strFile;
      var ds = Sql.ExcuteReader(cmd);
      var dtbl = ds.Tables[0];
      dtbl.DefaultView.Sort = "stt";
      // The spec string lists the columns of the result table that the browse grid shows.
      oBrowseF3 = new FormBrowse1(StartupBase.SysObj, dtbl.DefaultView,
                                  "stt:45:h=Stt:HR" +
                                  ";field_name:130:h=Mã chỉ tiêu" +
                                  ";name:255:h=Tên chỉ tiêu" +
                                  ";name2:255:h=Tên 2" +
                                  ";kind:100:h=Cách tính" +
                                  ";tk:255:h=Tk" +
                                  ";tk_du:255:h=Tk đối ứng" +
                                  ";replace:255:h=Công thức");

      // The title uses ten_maubc2 when the interface is not Vietnamese, followed by the template's
      // file name.
      if (!StartupBase.IsVie) strName = eArg.Data["ten_maubc2"].ToString().Trim();

      oBrowseF3.frmBrw.Title = string.Format("{0} - {1}", strName, strFile);
      oBrowseF3.frmBrw.LanguageID = "ZCCT_TP_1";
      // Handlers are attached only while the modal browse is open and detached once ShowDialog
      // returns, before the static reference is cleared.
      oBrowseF3.F2 += OBrowseF3_F2;
      oBrowseF3.F3 += OBrowseF3_F3;
      oBrowseF3.F4 += OBrowseF3_F4;
      oBrowseF3.F5 += OBrowseF3_F5;
      oBrowseF3.Ctrl_F4 += OBrowseF3_Ctrl_F4;
      oBrowseF3.F8 += OBrowseF3_F8;
      oBrowseF3.frmBrw.ToolBar.Cm_Xem += ToolBar_Cm_Xem;
      oBrowseF3.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
      oBrowseF3.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
      oBrowseF3.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
      oBrowseF3.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
      oBrowseF3.ShowDialog();
      oBrowseF3.F2 -= OBrowseF3_F2;
      oBrowseF3.F3 -= OBrowseF3_F3;
      oBrowseF3.F4 -= OBrowseF3_F4;
      oBrowseF3.F5 -= OBrowseF3_F5;
      oBrowseF3.Ctrl_F4 -= OBrowseF3_Ctrl_F4;
      oBrowseF3.F8 -= OBrowseF3_F8;
      oBrowseF3.frmBrw.ToolBar.Cm_Xem -= ToolBar_Cm_Xem;
      oBrowseF3.frmBrw.ToolBar.Cm_Sua -= ToolBar_Cm_Sua;
      oBrowseF3.frmBrw.ToolBar.Cm_Moi -= ToolBar_Cm_Moi;
      oBrowseF3.frmBrw.ToolBar.Cm_Copy -= ToolBar_Cm_Copy;
      oBrowseF3.frmBrw.ToolBar.Cm_Xoa -= ToolBar_Cm_Xoa;
      oBrowseF3 = null;
    }

    /// <summary>
    /// Keys and toolbar commands share these actions: F2 or Xem views, F3 or Sua edits, F4 or Moi
    /// adds, Ctrl+F4 or Copy copies, and F8 or Xoa deletes. F5 has no action.
    /// </summary>
    private void ToolBar_Cm_Copy() { this.EditMau(ActionTask.Copy); }
    private void ToolBar_Cm_Xoa() { this.DelMau(); }
    private void ToolBar_Cm_Moi() { this.EditMau(ActionTask.Add); }
    private void ToolBar_Cm_Sua() { this.EditMau(ActionTask.Edit); }
    private void ToolBar_Cm_Xem() { this.EditMau(ActionTask.View); }

    private void OBrowseF3_F8(object sender, EventArgs e)
    {
      ToolBar_Cm_Xoa();
    }

    private void OBrowseF3_Ctrl_F4(object sender, EventArgs e)
    {
      ToolBar_Cm_Copy();
    }

    private void OBrowseF3_F5(object sender, EventArgs e)
    {
    }

    private void OBrowseF3_F4(object sender, EventArgs e)
    {
      ToolBar_Cm_Moi();
    }

    private void OBrowseF3_F3(object sender, EventArgs e)
    {
      ToolBar_Cm_Sua();
    }

    private void OBrowseF3_F2(object sender, EventArgs e)
    {
      ToolBar_Cm_Xem();
    }


    private void Manager_CommandMauDeleted(object sender, EventArgs e)
    {
      // The event args are cast to NorvaVia4.MauEventArgs, and the template's rows are removed by
      // ZCCT_TP_Del_mau keyed on file_maubc.
      var eArg = e as NorvaVia4.MauEventArgs;
      var cmd = new SqlCommand("EXEC [ZCCT_TP_Del_mau] @Mau_bc");
      cmd.Parameters.Add("@Mau_bc", SqlDbType.VarChar).Value = eArg.Data["file_maubc"];
      Sql.ExcuteNonQuery(cmd);
    }

    private void Manager_CommandMauModify(object sender, EventArgs e)
    {
    }

    private void Manager_CommandMauInsert(object sender, EventArgs e)
    {
      // The rows of template Ma_mau_copy are copied to the new template's file_maubc by
      // ZCCT_TP_Copy_mau.
      var eArg = e as NorvaVia4.MauEventArgs;
      var cmd = new SqlCommand("EXEC [ZCCT_TP_Copy_mau] @Mau_bc_from, @Mau_bc_to");
      cmd.Parameters.Add("@Mau_bc_from", SqlDbType.VarChar).Value = eArg.Ma_mau_copy;
      cmd.Parameters.Add("@Mau_bc_to", SqlDbType.VarChar).Value = eArg.Data["file_maubc"];
      Sql.ExcuteNonQuery(cmd);
    }

    // ========================= EDIT =========================

    private void EditMau(ActionTask mode)
    {
      // Nothing happens when the active record is the grid's filter row.
      var drv = oBrowseF3.DataGrid.ActiveRecord as DataRecord;
      if (drv is FilterRecord) return;
      var r = drv.DataItem as DataRowView;


      // The dialog title comes from the manager's active template row, not from the browse row.
      var manager_Record = manager.ActiveRecordFrmListTemplate as DataRecord;
      var manager_r = manager_Record.DataItem as DataRowView;
      var loai = r["loai"].ToString().Trim();
      // An empty loai marks a row that Edit refuses; View, Add and Copy still proceed.
      if (mode == ActionTask.Edit && loai == "")
      {
        ExMessageBox.Show(1211, "Chỉ tiêu bắt buộc, không được sửa!");
        return;
      }

      string str;
      if (StartupBase.IsVie) str = manager_r["ten_maubc"].ToString().Trim();
      else str = manager_r["ten_maubc2"].ToString().Trim();
      str += " - " + manager_r["file_maubc"].ToString();
      var readOnly = false;
      if (mode == ActionTask.Edit)
      {
        if (StartupBase.M_LAN == "V")
          str += " - Sửa";
        else
          str += " - Edit";
      }
      else if (mode == ActionTask.View)
      {
        readOnly = true;
        if (StartupBase.M_LAN == "V")
          str += " - Xem";
        else
          str += " - View";
      }
      else
      {
        if (StartupBase.M_LAN == "V")
          str += " - Thêm";
        else
          str += " - New";
      }

      // The dialog always works on a one-row copy in a cloned table, so cancelling leaves the
      // grid's row untouched.
      DataTable tbl =
        r.Row.Table.Clone();  // Tạo bảng mới và cho thêm 1 dòng trường hợp thêm mới dùng lại chung một Dialog
      if (mode == ActionTask.Add)
        tbl.Rows.Add(tbl.NewRow());
      else
        tbl.Rows.Add(r.Row.ItemArray);


      var cttpRow = tbl.DefaultView[0];
      // A new row inherits mau_bc, ttqd and loai from the active row. Add and Copy set id to -1
      // and later take the id returned by ZCCT_TP_Edit, while Edit keeps the existing id.
      if (mode == ActionTask.Add)
      {
        cttpRow["id"] = -1;
        cttpRow["mau_bc"] = r["mau_bc"];
        cttpRow["ttqd"] = r["ttqd"];
        cttpRow["loai"] = r["loai"];
      }

      if (mode == ActionTask.Copy) cttpRow["id"] = -1;

      var oF3 = new ZCCT_TPF3(mode)
      {
        DataContext = cttpRow,
        IsReadOnly = readOnly,
        Title = SysFunc.Cat_Dau(str),
        Mode = mode
      };

      // Only a dialog result of true in a non-View mode saves anything.
      if (oF3.ShowDialog() != true || mode == ActionTask.View) return;

      var newId = AddOrUpdate(cttpRow);
      switch (mode)
      {
        case ActionTask.Add:
        case ActionTask.Copy:
          cttpRow["id"] = newId;

          // The saved values, including the new id, are appended to the browse view as a new row.
          var dtv = oBrowseF3.ObrowseView;
          var newRow = dtv.AddNew();
          newRow.BeginEdit();
          newRow.Row.ItemArray = cttpRow.Row.ItemArray;
          newRow.EndEdit();

          // Selection of the new record is queued at Background priority, so it runs after
          // higher-priority dispatcher work such as the grid reacting to the new row. If no record
          // wraps newRow, the active record stays as it was.
          this.Dispatcher.BeginInvoke((Action)(() =>
          {
            var newRecord = oBrowseF3.DataGrid.Records.FirstOrDefault(x =>
            {
              var record = x as DataRecord;
              return record.DataItem as DataRowView == newRow;
            });
            if (newRecord == null) return;
            oBrowseF3.DataGrid.ActiveRecord = newRecord;
          }), DispatcherPriority.Background);
          break;
        case ActionTask.Edit:
          // The edited values are copied back into the grid's row, and AcceptChanges on its table
          // clears the row's modified state.
          r.BeginEdit();
          r.Row.ItemArray = cttpRow.Row.ItemArray;
          r.BeginEdit();
          r.DataView.Table.AcceptChanges();
          break;
      }
    }

    private void DelMau()
    {
      var drv2 = oBrowseF3.DataGrid.ActiveRecord as DataRecord;
      if (drv2 is FilterRecord) return;
      var r = drv2.DataItem as DataRowView;
      // The dialog defaults to No, and only an explicit Yes deletes.
      if (ExMessageBox.Show(123, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                            MessageBoxResult.No) != MessageBoxResult.Yes) return;

      // The database row is deleted by id before the row is removed from the grid's view.
      Delete(r);
      r.Delete();
    }

    /// <summary>
    /// Every editable column of the row is sent to the ZCCT_TP_Edit procedure, and its scalar
    /// result is converted to int by Sys.Data.ToInt as the row's id.
    /// </summary>
    private int AddOrUpdate(DataRowView r)
    {
      var cmd = new SqlCommand("[ZCCT_TP_Edit]");
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.Parameters.Add("@Id", SqlDbType.Int).Value = r["id"];
      cmd.Parameters.Add("@Mau_bc", SqlDbType.NVarChar).Value = r["mau_bc"];
      cmd.Parameters.Add("@Ttqd", SqlDbType.VarChar).Value = r["ttqd"];
      cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = r["stt"];
      cmd.Parameters.Add("@Field_name", SqlDbType.VarChar).Value = r["field_name"];
      cmd.Parameters.Add("@Loai", SqlDbType.VarChar).Value = r["loai"];
      cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = r["tk"];
      cmd.Parameters.Add("@Tk_du", SqlDbType.VarChar).Value = r["tk_du"];
      cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = r["name"];
      cmd.Parameters.Add("@Name2", SqlDbType.NVarChar).Value = r["name2"];
      cmd.Parameters.Add("@Replace", SqlDbType.VarChar).Value = r["replace"];
      var newId = Sql.ExcuteScalar(cmd);

      return Sys.Data.ToInt(newId);
    }

    private void Delete(DataRowView r)
    {
      // Only the ct_tp row with this id is deleted; the grid row is removed by the caller.
      var cmd = new SqlCommand("DELETE ct_tp WHERE id = @Id");
      cmd.Parameters.Add("@Id", SqlDbType.Int).Value = r["id"];
      Sql.ExcuteNonQuery(cmd);
    }
  }
}
