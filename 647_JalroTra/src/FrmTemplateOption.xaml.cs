/*
 * Lets the user edit per-template option values in a grid and save them for one template number.
 * The constructor loads every option flagged as a template option, paired with this template's
 * stored value or an empty string, and binds it to the grid. OK rewrites that template's rows in a
 * single batch: it deletes them all, then inserts one row per non-blank value. Both buttons close
 * the window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data.SqlClient;
using SysLib;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for FrmTemplateOption.xaml
    /// </summary>
    public partial class FrmTemplateOption : Form
    {
        /// <summary>
        /// Template number from the constructor, reused by the OK handler to scope the delete and
        /// the inserts.
        /// </summary>
        private int stt;

        public FrmTemplateOption(SysObject sysObj,int stt_mau)
        {
            InitializeComponent();
            stt = stt_mau;
            SqlCommand cmd = new SqlCommand();
            // The template filter sits in the join condition, not the WHERE clause, so options
            // with no stored value for this template still appear with an empty value.
            cmd.CommandText = "SELECT a.name,a.descript, CASE WHEN b.value IS NULL THEN '' ELSE b.value END as value FROM options a LEFT JOIN templateoptions b ON (a.name = b.name AND stt_mau LIKE @stt_mau) WHERE a.isTemplateOptions = 1";
            cmd.Parameters.Add("@stt_mau", SqlDbType.Int).Value = stt_mau;

            DataTable dtb = Sql.ExcuteReader(cmd).Tables[0];
            // The grid is bound to the table's default view, so user edits change these rows,
            // which the OK handler reads back.
            GrdOptions.DataSource = dtb.DefaultView;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                SqlCommand _sqcmd = new SqlCommand();
                string q = "DELETE FROM templateoptions WHERE stt_mau = " + stt.ToString() + "; ";
                for (int i = 0; i < GrdOptions.Records.Count; i++)
                {
                    Infragistics.Windows.DataPresenter.DataRecord dtr = GrdOptions.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                    var dtr2 = dtr.DataItem as DataRowView;
                    // Values that are null or only whitespace are skipped, so clearing a cell
                    // removes that option for the template.
                    if (dtr2["value"] != DBNull.Value && !string.IsNullOrEmpty(dtr2["value"].ToString().Trim()))
                    {
                        // Parameter names carry the record index so each insert gets distinct
                        // ones. For example, if only record 1 has a value, the batch is the delete
                        // plus one insert using @name1 and @value1.
                        q = q + "INSERT INTO templateoptions(stt_mau,name,value) VALUES(" + stt.ToString() + ",@name" + i.ToString() + ",@value" + i.ToString() + ") ;";
                        _sqcmd.Parameters.AddWithValue("@name" + i.ToString(), dtr2["name"].ToString());
                        _sqcmd.Parameters.AddWithValue("@value" + i.ToString(), dtr2["value"].ToString());
                    }
                }
                _sqcmd.CommandText = q;
                Sql.ExcuteNonQuery(_sqcmd);
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the window still closes.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
