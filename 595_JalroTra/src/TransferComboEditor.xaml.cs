/*
 * Combo box whose items are check boxes for transaction codes read from v_dmmagdloc, with an
 * optional "ALL" row that sets and follows the others. When an item's check changes,
 * OnValueChanged keeps the ALL row in step and joins the checked codes into a comma-separated
 * string. It writes that string into the "chon" column of every row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
  /// <summary>
  /// Interaction logic for TransferComboEditor.xaml
  /// </summary>
  public partial class TransferComboEditor : ComboBox
  {
    public static readonly DependencyProperty M_LANProperty = DependencyProperty.Register("M_LAN", typeof(string), typeof(TransferComboEditor), new UIPropertyMetadata("V"));

    /// <summary>
    /// The wrapper ignores its dependency property: the getter returns StartupBase.M_LAN and the
    /// setter discards the value. SysObj below works the same way.
    /// </summary>
    public string M_LAN
    {
      get { return StartupBase.M_LAN; }
      set { }
    }

    public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysLib.SysObject), typeof(TransferComboEditor), new UIPropertyMetadata(null));

    public SysLib.SysObject SysObj
    {
      get { return StartupBase.SysObj; }
      set { }
    }

    public static readonly DependencyProperty CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(TransferComboEditor), new UIPropertyMetadata(""));

    /// <summary>
    /// Filter code for the load query; a null value is sent as an empty string.
    /// </summary>
    public string Code
    {
      get { return (string)GetValue(CodeProperty); }
      set { SetValue(CodeProperty, value); }
    }

    public TransferComboEditor()
    {
      InitializeComponent();
    }

    private void cbo_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Loads the ALL row plus every row whose comma-separated code_list contains Code, as
        // tested by dbo.InList.
        SqlCommand cmd = new SqlCommand("SELECT * FROM v_dmmagdloc WHERE ma_gd = 'ALL' OR dbo.InList(@code, code_list, ',') = 1");
        cmd.Parameters.Add(new SqlParameter("@code", SqlDbType.NVarChar)).Value = Code ?? "";
        DataSet ds = Sql.ExcuteReader(cmd);
        // The view is sorted by sort and then ma_gd. OnValueChanged treats the first row of this
        // view as the ALL row only if its ma_gd is "ALL".
        ds.Tables[0].DefaultView.Sort = "sort,ma_gd";
        // For any language other than "V", ten_gd2 is copied over ten_gd in the loaded rows.
        if(M_LAN != "V")
        {
          foreach (DataRow row in ds.Tables[0].Rows)
            row["ten_gd"] = row["ten_gd2"];
        }
        ItemsSource = ds.Tables[0].DefaultView;
      }
      catch (Exception)
      {

      }

    }


    /// <summary>
    /// Set while the handler changes rows; any call that arrives meanwhile returns at once.
    /// </summary>
    bool isrunning = false;
    private void OnValueChanged(object sender, RoutedEventArgs e)
    {
      var item = (sender as CheckBox).DataContext as DataRowView;
      if (isrunning) return;
      var dataview = item.DataView;
      isrunning = true;
      if (dataview[0]["ma_gd"].ToString() == "ALL")
      {
        if (item["ma_gd"].ToString() != "ALL")
        {
          // Clearing an ordinary row clears ALL. Checking one sets ALL only when every ordinary
          // row is now checked.
          if (!((bool)item["tag"]))
          {
            dataview[0]["tag"] = false;
          }
          else
          {
            if (dataview.Cast<DataRowView>().All(x => x["ma_gd"].ToString() == "ALL" ? true : (bool)x["tag"]))
              dataview[0]["tag"] = true;
            else
              dataview[0]["tag"] = false;
          }

        }
        else if (item["ma_gd"].ToString() == "ALL")
        {
          // All is used here as a loop: the lambda always returns true, so every ordinary row gets
          // the ALL row's tag.
          dataview.Cast<DataRowView>().All(x =>
          {
            if (x["ma_gd"].ToString() == "ALL") return true;
            x["tag"] = item["tag"];
            return true;
          }
          );
        }
      }
      
      // For example, with A and B checked and C clear, temp is "A,B".
      string temp = String.Join(",", dataview.Cast<DataRowView>().Where(x => x["ma_gd"].ToString() != "ALL" && ((bool)(x["tag"]))).Select(a => a["ma_gd"].ToString()).ToArray());
      // When every ordinary row is checked, the list is replaced by the M_ALL_MA_GD system
      // variable, read through Var or GetSysVar2 depending on M_LAN.
      if (dataview.Cast<DataRowView>().All(x => x["ma_gd"].ToString() == "ALL" ? true : (bool)x["tag"]))
        temp = M_LAN == "V" ? Sys.Var["M_ALL_MA_GD"].ToString().Trim() : Sys.Var.GetSysVar2("M_ALL_MA_GD").ToString().Trim();

      // Every row receives the same string, so any row can supply the current selection.
      foreach (DataRowView x1 in item.DataView)
        x1["chon"] = temp;
      isrunning = false;
    }
  }

}
