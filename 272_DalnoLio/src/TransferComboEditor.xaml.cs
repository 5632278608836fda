/*
 * A combo box that loads its items from a database view filtered by Code, with each item's check
 * box kept in step with the row whose ma_gd is ALL. On load it queries and sorts the rows. Each
 * check box change rebuilds a comma-joined list of the checked codes and writes it into the chon
 * column of every row. The language and system object properties read statics on StartupBase and
 * ignore assignments.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;


namespace DalnoLio
{
    public partial class TransferComboEditor : ComboBox
    {
        public static readonly DependencyProperty M_LANProperty = DependencyProperty.Register("M_LAN", typeof(string), typeof(TransferComboEditor), new UIPropertyMetadata(StartupBase.M_LAN));
        public static readonly DependencyProperty SysObjProperty = DependencyProperty.Register("SysObj", typeof(SysLib.SysObject), typeof(TransferComboEditor), new UIPropertyMetadata(StartupBase.SysObj));
        public static readonly DependencyProperty CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(TransferComboEditor), new UIPropertyMetadata(""));

        /// <summary>
        /// Set while OnValueChanged edits tag values, so check box events raised by those edits
        /// return at once instead of recalculating.
        /// </summary>
        private bool isrunning = false;

        public TransferComboEditor()
        {
            InitializeComponent();
        }

        public string M_LAN
        {
            get { return StartupBase.M_LAN; }
            set { }
        }
        public SysLib.SysObject SysObj
        {
            get { return StartupBase.SysObj; }
            set { }
        }

        public string Code
        {
            get { return (string)this.GetValue(CodeProperty); }
            set { this.SetValue(CodeProperty, value); }
        }

        private void cbo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM v_dmmagdloc WHERE ma_gd = 'ALL' OR dbo.InList(@code, code_list, ',') = 1");
                cmd.Parameters.AddWithValue("@code", this.Code ?? "");
                DataSet ds = Sql.ExcuteReader(cmd);
                ds.Tables[0].DefaultView.Sort = "sort,ma_gd";
                // For any language other than V, every row's ten_gd is overwritten with its
                // ten_gd2 value before the view is bound.
                if (this.M_LAN != "V")
                {
                    foreach(DataRow r in ds.Tables[0].Rows)
                        r["ten_gd"] = r["ten_gd2"];
                }
                this.ItemsSource = ds.Tables[0].DefaultView;

            }
            catch (System.Exception ex)
            {
            }
        }



        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            DataRowView dr = chk.DataContext as DataRowView;
            if (isrunning) return;
            DataView dncd = (DataView)dr.DataView;
            isrunning = true;
            // Syncing with ALL happens only when the ALL row sorts first. A cleared code unchecks
            // ALL. A checked code checks ALL only if every other row is checked. A change on ALL
            // itself is copied to every other row.
            if (dncd[0]["ma_gd"].ToString() == "ALL")
            {
				if (dr["ma_gd"].ToString() != "ALL")
				{
					if (!(bool)dr["tag"]) 
                        dncd[0]["tag"] = false;
					else 
                        if (dr.DataView.Cast<DataRowView>().All(x =>
                        {
                            if (x["ma_gd"].ToString() == "ALL") return true;
                            return (bool)x["tag"];
                        })) dncd[0]["tag"] = true;
					else dncd[0]["tag"] = false;
				}
				else
					if (dr["ma_gd"].ToString() == "ALL")
					dr.DataView.Cast<DataRowView>().All(x => 
					{ 
                        if (x["ma_gd"].ToString() == "ALL") return true; 
                        x["tag"] = dr["tag"]; 
                        return true; 
                    });
            }

            //ghep list ma giao dich lai thanh chuoi
            string temp = string.Join(",", dr.DataView.Cast<DataRowView>().Where(x => x["ma_gd"].ToString() != "ALL" && (bool)x["tag"]).Select(a => a["ma_gd"].ToString()).ToArray());
            //check all radio dc check chua ?
            if (dr.DataView.Cast<DataRowView>().All(x =>
            {
                if (x["ma_gd"].ToString() == "ALL") return true;
                return (bool)x["tag"];
            })) temp = M_LAN == "V" ? Sys.Var["M_ALL_MA_GD"].ToString().Trim() : Sys.Var2["M_ALL_MA_GD"].ToString().Trim();

            // Example: rows ALL, A, B with only A checked give A; with A and B both checked, the
            // list is replaced by the M_ALL_MA_GD setting, and every row receives the same value.
            foreach (DataRowView row in dr.DataView) row["chon"] = temp;

            isrunning = false;
        }
    }
}
