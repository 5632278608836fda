/*
 * Lets the user edit the template options for one template number. The constructor loads every
 * option flagged as a template option into GrdOptions, with its stored value or an empty string.
 * OK rewrites the stored values for that number in one batch. Cancel closes the form, and OK
 * closes it after saving or after logging an error.
 */
using Infragistics.Windows.Helpers;

using System;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for FrmTemplateOption.xaml
    /// </summary>
    public partial class FrmTemplateOption : Form
    {
        int stt;
        public FrmTemplateOption(SysLib.SysObject sysObj, int stt_mau)
        {
            InitializeComponent();
            stt = stt_mau;
            System.Data.SqlClient.SqlCommand sql = new System.Data.SqlClient.SqlCommand();
            // The left join keeps options with no stored value yet, showing them with an empty
            // value.
            sql.CommandText = "SELECT a.name,a.descript, CASE WHEN b.value IS NULL THEN '' ELSE b.value END as value FROM options a LEFT JOIN templateoptions b ON (a.name = b.name AND stt_mau = @stt_mau) WHERE a.isTemplateOptions = 1";
            sql.Parameters.Add("@stt_mau", System.Data.SqlDbType.Int).Value = stt_mau;
            System.Data.DataTable dt = Sql.ExcuteReader(sql).Tables[0];
            GrdOptions.DataSource = dt.DefaultView;
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Data.SqlClient.SqlCommand sql1 = new System.Data.SqlClient.SqlCommand();
                // All existing rows for the template are deleted first, and then only non-blank
                // values are inserted, so clearing a value in the grid removes it.
                string s = "DELETE FROM templateoptions WHERE stt_mau = " + stt.ToString() + "; ";
                for (int i = 0; i < GrdOptions.Records.Count; i++)
                {
                    System.Data.DataRowView r = (GrdOptions.Records[i] as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView;
                    if (r["value"] != DBNull.Value && !string.IsNullOrEmpty(r["value"].ToString().Trim()))
                    {
                        // Parameter names carry the record index, so each inserted row gets its
                        // own @name and @value pair; indexes of skipped records are simply unused.
                        s += "INSERT INTO templateoptions(stt_mau,name,value) VALUES(" + stt.ToString() + ",@name" + i.ToString() + ",@value" + i.ToString() + ") ;";
                        sql1.Parameters.AddWithValue("@name" + i.ToString(), r["name"].ToString());
                        sql1.Parameters.AddWithValue("@value" + i.ToString(), r["value"].ToString());
                    }
                }
                sql1.CommandText = s;
                // The delete and all inserts go to the server as one command text.
                Sql.ExcuteNonQuery(sql1);
            }
            catch (Exception ex)
            {
                // A failure is logged, and the form still closes below.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

    }

}
