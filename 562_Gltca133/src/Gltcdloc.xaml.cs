/*
 * A filter dialog for the Gltca133 report. It lists the report's templates from dmmaubc in a combo
 * and checks the date range. On OK it copies the chosen template's settings into StartUp's static
 * fields, marks that template as the default and hides itself, so ShowDialog returns true. The
 * template button opens a NorvaVia.Manager whose view, add, copy and edit commands open a GltcaF
 * editor on a one-row copy. CheckTemplate, IsInFomula and CheckNorm test that each template row's
 * cach_tinh formula uses only ma_so codes that exist.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SysLib;
using LorlaNor;
using System.Diagnostics;

namespace Gltca133
{
  public partial class GltcaLoc : SmReport.FormFilter
  {
    /// <summary>
    /// Built in the constructor with the table's key fields "stt;ma_so". The template editing,
    /// ReportDataTemplate and CheckCode all read its detail grid.
    /// </summary>
    NorvaVia.Manager manager;

    public GltcaLoc()
    {
      InitializeComponent();
      // Fills the template combo while the form is being built, so ConfirmGridView_OnOk can read
      // SelectedItem once rows exist.
      LoadReportTemplate();
      manager = new NorvaVia.Manager(JalroTra.StartupBase.SysObj, "Gltca133", StartUp.TemplateFields, "stt;ma_so");
      // Queued at Background priority, so SearchInit runs after construction and the first layout
      // have finished.
      Dispatcher.BeginInvoke((Action)(() =>
      {
        txtMaDVCS.SearchInit();
      }), System.Windows.Threading.DispatcherPriority.Background);
    }

    public string AdvanceFilter
    {
      get
      {
        // Each read rebuilds the SQL from the grid search before returning its first clause, so
        // the getter has a side effect.
        GridSearch._GenerateSQLString();
        return GridSearch.arrStrFilter[0];
      }
    }

    void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
    {
      // Each check shows a message, focuses the bad field and returns. bResult stays false, so the
      // caller sees a cancelled dialog only if the user closes it.
      if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || txtNgay_ct1.IsValueValid == false)
      {
        ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        txtNgay_ct1.Focus();
        return;
      }

      if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || txtNgay_ct2.IsValueValid == false)
      {
        ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        txtNgay_ct2.Focus();
        return;
      }

      // The comparison is strict, so equal start and end dates pass as a one-day range.
      if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
      {
        ExMessageBox.Show(2370, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        txtNgay_ct2.Focus();
        return;
      }
      // Needs a selected template. LoadReportTemplate selects index 0 whenever it loads any rows.
      string mau_bc = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
      ((DataTable)this.DataContext).Rows[0]["chon_mau"] = mau_bc;
      
      StartUp.M_TT_QD = ((DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();
      StartUp.NH_BC = ((DataRowView)cboChon_mau.SelectedItem).Row["nh_bc"].ToString();
      // LoadReportTemplate selects isnull(nh_dh,0), so this text is never DBNull.
      StartUp.NH_DH = int.Parse(((DataRowView)cboChon_mau.SelectedItem).Row["nh_dh"].ToString());
      
      // Collects the chosen template's distinct code and formula pairs. CheckTemplate then shows a
      // message for the first bad row.
      string cmd_get_last_step = @"select DISTINCT ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";
      SqlCommand cmdTemplate = new SqlCommand(cmd_get_last_step);
      cmdTemplate.Parameters.AddWithValue("@mau_bc", mau_bc);
      DataTable tmp = StartupBase.SysObj.ExcuteReader(cmdTemplate).Tables[0];
      CheckTemplate(tmp);
      bResult = true;
      DataRowView drv = cboChon_mau.SelectedItem as DataRowView;
      // One statement sets [default] to 1 on the chosen file and 0 on every other template of the
      // same report. LoadReportTemplate then preselects that file the next time.
      SqlCommand cmdDefault = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
      cmdDefault.Parameters.AddWithValue("@file_maubc", drv["file_maubc"]);
      cmdDefault.Parameters.AddWithValue("@ma_maubc", drv["ma_maubc"]);
      StartupBase.SysObj.ExcuteNonQuery(cmdDefault);
      // The form is hidden rather than closed, so the caller can still read its DataContext and
      // properties after ShowDialog returns.
      this.Hide();
    }
    bool bResult = false;
    /// <summary>
    /// Hides the base ShowDialog and returns bResult, which only a fully checked OK sets to true.
    /// </summary>
    public bool ShowDialog()
    {
      base.ShowDialog();
      return bResult;
    }
    protected override bool IsEnterToPassObject(object sender)
    {
      // Enter on a check box moves focus to the next control and is reported as handled.
      if (sender is Infragistics.Windows.Editors.XamCheckEditor)
      {
        (sender as Infragistics.Windows.Editors.XamCheckEditor).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        return true;
      }
      return base.IsEnterToPassObject(sender);
    }

    private void FrmGltcaLoc_Loaded(object sender, RoutedEventArgs e)
    {
      GridSearch.SysObj = this.BindingSysObj;
      GridSearch.filterID = "Gltca133";
      GridSearch.tableList = "ct00";
      txtNgay_ct1.Focus();
    }

    void LoadReportTemplate()
    {
      // Templates come back in their [order] column. A null nh_dh becomes 0.
      string commandText = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default], isnull(nh_dh,0) as nh_dh FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]", "dmmaubc", "Gltca133");
      DataSet data = StartupBase.SysObj.ExcuteReader(new SqlCommand(commandText));

      // With no result table the combo keeps its old items and selection.
      if (data.Tables.Count == 0)
        return;
      cboChon_mau.SelectedIndex = -1;
      cboChon_mau.ItemsSource = data.Tables[0].DefaultView;
      cboChon_mau.DisplayMemberPath = (JalroTra.StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2");
      cboChon_mau.SelectedIndex = 0;
      // Index 0 is the fallback, and the last row flagged "1" wins. For flags 0,1,0 the combo
      // selects index 1. Rows[i] matches the view's order because no sort or filter is set on it.
      for (int i = 0; i < data.Tables[0].DefaultView.Count; i++)
        if (data.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
          cboChon_mau.SelectedIndex = i;
    }

    string mau_bc;
    public string Mau_bc
    {
      get { return mau_bc; }
      set { mau_bc = value; }
    }

    private void btnTaoMau_Click(object sender, RoutedEventArgs e)
    {
      // The handlers are attached before Show and detached after it returns, so each click
      // subscribes only once. The combo is then reloaded to show templates added or renamed in the
      // manager.
      manager.CommandView += new NorvaVia.Manager.Command(manager_CommandView);
      manager.CommandInsert += new NorvaVia.Manager.Command(manager_CommandInsert);
      manager.CommandCopy += new NorvaVia.Manager.Command(manager_CommandCopy);
      manager.CommandModify += new NorvaVia.Manager.Command(manager_CommandModify);
      manager.CommandExit += new NorvaVia.Manager.Command2(manager_CommandExit);
      manager.Show();
      manager.CommandView -= new NorvaVia.Manager.Command(manager_CommandView);
      manager.CommandInsert -= new NorvaVia.Manager.Command(manager_CommandInsert);
      manager.CommandCopy -= new NorvaVia.Manager.Command(manager_CommandCopy);
      manager.CommandModify -= new NorvaVia.Manager.Command(manager_CommandModify);
      manager.CommandExit -= new NorvaVia.Manager.Command2(manager_CommandExit);
      LoadReportTemplate();
    }
    
    void manager_CommandExit(object sender, EventArgs e)
    {
      // Looks for ma_so values that appear more than once in the grid, skipping null or blank
      // ones. Codes A, B, A give tmp = ",A". The grid's current template is then checked.
      DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
      DataTable tbl = dv.ToTable(false, "ma_so").Copy();
      var dup_ma_so = from d in tbl.AsEnumerable().Where(d =>
        {
          string ma_so;
          if ((ma_so = d.Field<string>("ma_so")) != null)
          {
            return ma_so.Trim().Length > 0;
          }
          return false;
        })
                      group d by d.Field<string>("ma_so") into g
                      select new { ma_so = g.Key, count = g.Sum(x => 1) } into a//group by ma_so
                      where a.count > 1
                      select a.ma_so; //check dup ma_so
      string tmp = "";
      foreach (string s in dup_ma_so)
        tmp += "," + s.Trim();
      CheckTemplate(ReportDataTemplate);

    }
    private bool CheckTemplate(DataTable data)
    {
      // The copy gets a primary key in CheckNorm, so the template table's own schema is left
      // alone. The check stops at the first failing row.
      DataTable template = data;
      DataTable data2 = template.Copy();
      object v1, v2;
      foreach (DataRow r in template.Rows)
      {
        v1 = r["cach_tinh"];
        v2 = r["ma_so"];

        // A row with no formula is a leaf code, and some other row's formula must reference it.
        if (v1 is DBNull || v1.ToString().Trim().Length == 0)
        {
          if (!IsInFomula(data2, v2.ToString().Trim()))
          {
            ExMessageBox.Show(2400, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", v2.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return false;
          }
          continue;
        }

        if (!CheckNorm(data2,
            v1.ToString().Trim(), false)
            )
        {
          ExMessageBox.Show(2405, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", v2.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

          return false;
        }
      }
      return true;
    }


    public DataTable ReportDataTemplate
    {
      get
      {
        DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
        // The RowFilter stays on the grid's own view after this getter returns. The result keeps
        // distinct code and formula pairs only.
        dv.RowFilter = "ma_so NOT IS NULL";
        return dv.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
      }
    }
    private bool IsInFomula(DataTable data, string code)
    {
      object v;
      foreach (DataRow r in data.Rows)
      {
        v = r["cach_tinh"];
        if (v is DBNull || v.ToString().Trim().Length == 0)
        {
          continue;
        }
        else
        {
          // Uses a plain substring test, so code "A1" also matches a formula containing "A10".
          if (v.ToString().Contains(code.Trim()))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// An empty formula is valid. If the key can't be set, for example because ma_so has duplicates
    /// or nulls, the formula is accepted without checking.
    /// </summary>
    public static bool CheckNorm(DataTable data, string norm, bool notify)
    {
      norm = norm.Trim();
      if (norm.Length == 0)
        return true;
      try
      {
        data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
      }
      catch (System.Exception ex)
      {
        System.Diagnostics.Debug.Write(ex.Message);
        return true;
      }

      // Terms are split on every '+' and '-'. "A+B-C" looks up A, B and C, and each must be an
      // existing ma_so key.
      string[] arr = norm.Split("+-".ToCharArray());
      for (int i = 0; i < arr.Length; i++)
      {
        if (!data.Rows.Contains(arr[i]))
        {
          if (notify)
            ExMessageBox.Show(2410, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return false;
        }
      }
      return true;
    }

    void manager_CommandView(DataRowView drv)
    {
      // Each of the four manager commands opens EditMau with its matching mode.
      EditMau(drv, SmDefine.ActionTask.View);
    }

    void manager_CommandInsert(DataRowView drv)
    {
      EditMau(drv, SmDefine.ActionTask.Add);
    }

    void manager_CommandCopy(DataRowView drv)
    {
      EditMau(drv, SmDefine.ActionTask.Copy);
    }

    void manager_CommandModify(DataRowView drv)
    {
      EditMau(drv, SmDefine.ActionTask.Edit);
    }

    void EditMau(DataRowView drv, SmDefine.ActionTask mode)
    {
      // The row's values are saved so that a cancelled view or edit can restore them.
      var bakData = drv.Row.ItemArray;
      // The title uses the list's first column for language "V" and the second column otherwise.
      // The file name and a mode word are then added.
      string r_name = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value).ToString().Trim();
      if (JalroTra.StartupBase.M_LAN != "V")
        r_name = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value).ToString().Trim();

      r_name += " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim();
      if (mode == SmDefine.ActionTask.Edit)
      {
        if (JalroTra.StartupBase.M_LAN == "V")
          r_name += " - Sửa";
        else
          r_name += " - Edit";
      }
      else
        if (mode == SmDefine.ActionTask.View)
      {
        if (JalroTra.StartupBase.M_LAN == "V")
          r_name += " - Xem";
        else
          r_name += " - View";
      }
      else
      {
        if (JalroTra.StartupBase.M_LAN == "V")
          r_name += " - Thêm";
        else
          r_name += " - New";
        // For add and copy, the new row takes every value of the active detail row but keeps its
        // own id. With no active row, only mau_bc is set, from the selected template.
        if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
        {
          object id = drv.Row["id"];
          drv.Row.ItemArray = ((manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray);
          drv.Row["id"] = id;
        }
        else
          drv.Row["mau_bc"] = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells["file_maubc"].Value);
      }
      // Clone copies the schema only. The editor works on this detached one-row table, and drv
      // changes only when the user confirms.
      DataTable data = drv.Row.Table.Clone();
      data.Rows.Add(drv.Row.ItemArray);
      GltcaF frm = new GltcaF(mode);
      frm.DisplayLanguage = this.DisplayLanguage;
      frm.DataContext = data;
      frm.BindingSysObj = this.BindingSysObj;
      frm.Title = LorlaNor.SysFunc.Cat_Dau(r_name);
      frm.Mode = mode;
      frm.ReportDataTemplate = ReportDataTemplate;
      frm.CodeIsExisted = new GltcaF.ValidateCode(CheckCode);
      LorlaNor.SysFunc.LoadIcon(frm);
      if (frm.ShowDialog() == true)
      {
        drv.Row.ItemArray = data.Rows[0].ItemArray;
        // Deferred until the dialog has closed. Each cell leaves edit mode before its value is
        // set, so the grid shows the saved values.
        Dispatcher.BeginInvoke((Action)(() =>
        {
          if (manager.FormDetail.ActiveRecord != null)
          {
            DataRecord record = manager.FormDetail.ActiveRecord;
            object id = drv.Row["id"];
            foreach (Field f in ((((Record)(record)).DataPresenter as XamDataGrid).DefaultFieldLayout).Fields)
            {
              record.Cells[f.Name].EndEditMode();
              record.Cells[f.Name].Value = drv[f.Name];
            }
          }
        }), System.Windows.Threading.DispatcherPriority.Background);
      }
      else
      {
        // A cancelled add or copy removes the placeholder row. A cancelled view or edit puts back
        // the saved values.
        if (mode == SmDefine.ActionTask.Add || mode == SmDefine.ActionTask.Copy)
        {
          drv.Delete();
          drv.EndEdit();
        }
        else
          drv.Row.ItemArray = bakData;
      }
    }

    bool CheckCode(String ma_so)
    {
      // A blank code returns false before the grid's table is searched.
      if (ma_so.Trim() == "")
        return false;
      DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
      DataRow[] ret;
      ret = dv.Table.Select(String.Format("ma_so = '{0}'", ma_so));
      return false;
    }
      
    private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
    {

      if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || txtNgay_ct1.IsValueValid == false)
        return;

      // Fills the comparison start date one year earlier. AddMonths clamps to the month's length,
      // so February 29 gives February 28.
      txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
    }

    private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
    {
      if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || txtNgay_ct2.IsValueValid == false)
        return;

      // Fills the comparison end date one year before the end date, with the same clamping.
      txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
    }
    
  }
    
}
