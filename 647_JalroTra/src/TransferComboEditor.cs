using JalroTra.ControlLib;
using JalroTra.CrystalViewer;
using SmData;
using SmErrorLib;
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
        /// <summary>
        /// Set while OnValueChanged is writing tag values; any call made while it is set returns at
        /// once.
        /// </summary>
        bool isrunning;
        public TransferComboEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the shared StartupBase language code, and values assigned here are ignored; "V"
        /// keeps the ten_gd names and the Sys.Var lookup, while any other code uses the alternate
        /// names and GetSysVar2.
        /// </summary>
        public string M_LAN
        {
            get
            {
                return StartupBase.M_LAN;
            }
            set
            {
            }
        }
        public SysLib.SysObject SysObj
        {
            get { return StartupBase.SysObj; }
            set { }
        }


        public string Code
        {
            get { return (string)GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        private void cbo_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Query or binding failures are swallowed, leaving ItemsSource unchanged.
            try
            {
                // Loads the ALL row plus rows whose comma-separated code_list contains Code; a
                // null Code is sent as an empty string.
                SqlCommand cmd = new SqlCommand("SELECT * FROM v_dmmagdloc WHERE ma_gd = 'ALL' OR dbo.InList(@code, code_list, ',') = 1");
                cmd.Parameters.AddWithValue("@code", Code ?? "");
                DataSet ds = Sql.ExcuteReader(cmd);
                // Row order follows sort and then ma_gd; OnValueChanged treats view row 0 as the
                // ALL row only when its ma_gd is ALL.
                ds.Tables[0].DefaultView.Sort = "sort,ma_gd";
                // For any language other than V, the display name ten_gd is overwritten with
                // ten_gd2 in the loaded table.
                if (M_LAN != "V")
                {
                    foreach (DataRow e2 in ds.Tables[0].Rows)
                    {
                        e2["ten_gd"] = e2["ten_gd2"];
                    }
                }
                ItemsSource = ds.Tables[0].DefaultView;

            }
            catch (Exception ex)
            {
            }

        }

        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var item = checkbox.DataContext as DataRowView;

            if (isrunning)
                return;
            var dw = item.DataView;
            isrunning = true;
            // The checkboxes are synced with the ALL row only when that row sorts first.
            if (dw[0]["ma_gd"].ToString() == "ALL")
            {
                if (item["ma_gd"].ToString() != "ALL")
                {
                    // Unchecking any ordinary row clears ALL; checking one sets ALL only once
                    // every ordinary row is checked.
                    if ((bool)item["tag"] == false)
                    {
                        dw[0]["tag"] = false;
                    }
                    else
                    {
                        if (item.DataView.Cast<DataRowView>().All(x => x["ma_gd"].ToString() == "ALL" ? true : (bool)x["tag"] == true))
                        {
                            dw[0]["tag"] = true;
                        }
                        else
                        {
                            dw[0]["tag"] = false;
                        }
                    }
                }
                else if (item["ma_gd"].ToString() == "ALL")
                {
                    // All is used here only to visit every row: its lambda always returns true,
                    // and each non-ALL row copies the ALL row's tag.
                    item.DataView.Cast<DataRowView>().All(x =>
                    {
                        if (x["ma_gd"].ToString() == "ALL")
                        {
                            return true;
                        }
                        x["tag"] = item["tag"];
                        return true;
                    });
                }
            }

            // Joins the codes of checked ordinary rows; for example, K1 and K3 checked give
            // "K1,K3", and none checked gives an empty string.
            var temp = string.Join(",", item.DataView.Cast<DataRowView>().Where(x => x["ma_gd"].ToString() != "ALL" && (bool)x["tag"] == true).Select(a => a["ma_gd"].ToString()).ToArray());
            // When every ordinary row is checked, the list is replaced by the M_ALL_MA_GD system
            // text for the current language.
            if (item.DataView.Cast<DataRowView>().All(x => x["ma_gd"].ToString() == "ALL" ? true : (bool)x["tag"] == true))
            {
                temp = M_LAN == "V" ? Sys.Var["M_ALL_MA_GD"].ToString().Trim() : Sys.Var.GetSysVar2("M_ALL_MA_GD").ToString().Trim();
            }
            // The same summary text is written to chon on every row of the view.
            foreach (DataRowView row in item.DataView)
            {
                row["chon"] = temp;
            }
            isrunning = false;
        }


        public static readonly DependencyProperty M_LANProperty =
            DependencyProperty.Register("M_LAN", typeof(string),
            typeof(TransferComboEditor), new UIPropertyMetadata("V"));
        public static readonly DependencyProperty SysObjProperty =
            DependencyProperty.Register("SysObj", typeof(SysLib.SysObject),
            typeof(TransferComboEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CodeProperty =
            DependencyProperty.Register("Code", typeof(string), typeof(TransferComboEditor),
            new UIPropertyMetadata(""));
    }
}
