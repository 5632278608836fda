/*
 * Changes the code of the selected list item, for the list named by StartUp.ListId, from the value
 * passed to the constructor to a new one. On load, the input's maximum length is set to the length
 * of the list table's key column, looked up through dmdm and the table field list. On OK, the new
 * code must pass local checks, must not already exist, and must not nest with the old code. The
 * database procedures CheckExistListId, CheckLong and ChangeListId perform these checks and then
 * the change. After a successful change, a before/after log entry is written from oBrowse's active
 * record, which the caller must set for logging to happen.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Smdmlog;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FrameBrowse;
using JalroTra;
using static JalroTra.Sys;
using LordeVik;
using System.Data.SqlClient;

namespace FATSCD
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : Form
    {
        /// <summary>
        /// The code being replaced. It is compared trimmed but passed untrimmed to ChangeListId.
        /// </summary>
        private string OldValue;

        public frmChangeListId(string OldValue)
        {
            this.OldValue = OldValue;
            InitializeComponent();
        }
        public FormBrowse oBrowse = null;

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The checks run in order, and the first failure wins. Because the sameness test comes
            // first, a blank entry against a blank old code gets the "same as old code" message
            // rather than the empty one.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(1285, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
            }
            else if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(1290, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
            }
            else if (txtNewValue.Text.Trim().Contains(" "))
            {
                ExMessageBox.Show(1295, "Mã mới không được chứa các ký tự đặc biệt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
            }
            else
            {



                SqlCommand sql = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
                sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.ListId;
                sql.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
                // The scalar is cast directly to int. Any count above zero means the new code is
                // taken, and the change is blocked.
                int value1 = (int)Sql.ExcuteScalar(sql);
                // Gates the steps below: existence check, then nesting check, then the change
                // itself.
                bool IsF5 = true;
                if (value1 > 0)
                {
                    ExMessageBox.Show(1300, "Số thẻ tài sản [" + txtNewValue.Text.Trim() + "] đã có. Không đổi được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    IsF5 = false;
                }

                if (IsF5 == true)
                {
                    SqlCommand sqlZ = new SqlCommand("exec dbo.CheckLong @ma_dm, @newvalue, @oldvalue");
                    sqlZ.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.ListId;
                    sqlZ.Parameters.Add("@newvalue", SqlDbType.Char).Value = (txtNewValue.Text.Trim());
                    sqlZ.Parameters.Add("@oldvalue", SqlDbType.Char).Value = (OldValue.Trim());
                    // Any row returned by CheckLong means the old and new codes nest, which blocks
                    // the change.
                    DataTable dt = Sql.ExcuteReader(sqlZ).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        ExMessageBox.Show(1305, "Mã không được lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNewValue.SelectAll();
                        txtNewValue.Focus();
                        IsF5 = false;
                    }
                }


                if (IsF5 == true)
                {
                    


                    SqlCommand tt = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                    tt.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.ListId;
                    tt.Parameters.Add("@oldvalue", SqlDbType.Char).Value = (OldValue);
                    tt.Parameters.Add("@newvalue", SqlDbType.Char).Value = (txtNewValue.Text);

                    Sql.ExcuteNonQuery(tt);
                    // The result is set right after the database change, so the dialog reports
                    // success whether or not the log entry below gets written.
                    DialogResult = true;
                    try
                    {
                        DataRow dt1 = null;
                        DataRow dt2 = null;
                        DataRow dr = (this.oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                        if (dr != null)
                        {

                            // Two detached copies of the active row hold the before and after
                            // values. Only the copy for after gets the new code, and only when the
                            // log info names a code field present in the table.
                            dt1 = dr.Table.NewRow();
                            dt2 = dr.Table.NewRow();
                            dt1.ItemArray = dr.ItemArray;
                            dt2.ItemArray = dr.ItemArray;
                            LogInfo loginfo = LogInfo.GetItem(StartUp.sqlTableName);
                            if (!String.IsNullOrEmpty(loginfo.CodeField))
                            {
                                if (dt2.Table.Columns.Contains(loginfo.CodeField))
                                {
                                    dt2[loginfo.CodeField] = txtNewValue.Text;
                                    Dmlog.WriteF6(loginfo, dt1, dt2);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    { }





                }

            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNewValue.Focus();

            SqlCommand sql = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.ListId;
            DataTable dt = Sql.ExcuteReader(sql).Tables[0];

            DataTable dtField = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.ListId);
            // Rows[0] is read unchecked, so dmdm must hold an entry for StartUp.ListId.
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(dtField, dt.Rows[0]["tablekey"].ToString().Trim());

        }
    }
}
