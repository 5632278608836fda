/*
 * Lets the user resize one column in a database chosen from FrmMain.List_database. On confirm, the
 * handler checks the inputs and installs a procedure read from an embedded text resource. It then
 * calls that procedure, which returns script rows; these are joined and run against the same
 * database. Any script left over is shown in txtScript, and otherwise a success message appears. A
 * second button lists every column with the entered name through information_schema, and the size
 * box rejects non-integer input as it is typed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Database
{
    /// <summary>
    /// Interaction logic for FrmSetSizeField.xaml
    /// </summary>
    public partial class FrmSetSizeField : Window
    {
        private string strAlterColumn = "";
        public FrmSetSizeField()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from listing each database twice.
            cbbListData.Items.Clear();
            foreach (C_Data da in FrmMain.List_database)
            {
                cbbListData.Items.Add(da.Ten);
            }
        }
        private void Change_Size()
        {
            txtScript.Text = "";
            string cmm = "";
            // Single quotes are doubled so each value stays inside its SQL string literal, e.g.
            // a'b becomes a''b.
            cmm += "\n exec ChangeFieldSize '" + txtfieldName.Text.Trim().Replace("'", "''") + "', '" + txtSize.Text.Replace("'", "''") + "'";
            DataSet da = C_Data.GetDataQuery(cmm, cbbListData.Text);
            if (da == null) return;
            // With no rows nothing is executed and txtScript stays empty, which the click handler
            // treats as success.
            if (da.Tables[0].Rows.Count == 0) return;
            if (da.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow r in da.Tables[0].Rows)
                {
                    // The first column of each row becomes one line, so the rows form a single
                    // script that is executed in one call below.
                    txtScript.Text += r[0].ToString() + "\n";
                }
            }
            string tam = txtScript.Text;
            C_Data.ThucThi(tam, false, cbbListData.Text);
        }
        private void btSetSize_Click(object sender, RoutedEventArgs e)
        {
            txtScript.Visibility = Visibility.Collapsed;
            if (cbbListData.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
            }
            else
                if (txtfieldName.Text.Trim() == "")
                {
                    MessageBox.Show("Chưa nhập trường cần thay đổi"); txtfieldName.Focus();
                }
                else
                    if (txtSize.Text.Trim() == "" || txtSize.Text == "0")
                    {
                        MessageBox.Show("Chưa nhập độ rộng trường cần thay đổi"); txtSize.Focus();
                    }
                        else
                            if (int.Parse(txtSize.Text) > 2000)
                            {
                                MessageBox.Show("Độ rộng trường cần thay đổi qua lớn (dưới 2000)"); txtSize.Focus();
                            }
                            else
            {
                // The procedure must exist before Change_Size calls it, so CreateStore runs first.
                CreateStore();
                Change_Size();
                // Change_Size clears txtScript on entry, so only this second run's script decides
                // whether the box is shown.
                Change_Size();
                if (txtScript.Text.Trim() != "") txtScript.Visibility = Visibility.Visible; else MessageBox.Show("Thành công");
            }                        
        }
        private void CreateStore()
        {
            string str = GetStringFile();            
            C_Data.ThucThi(str, false, cbbListData.Text);
        }

        #region

        private string GetStringFile()
        {
            Assembly thisExe = this.GetType().Assembly;
            // The resource name is the default namespace plus folder and file name; if nothing
            // matches, GetManifestResourceStream returns null.
            System.IO.Stream file = thisExe.GetManifestResourceStream("Database.Resources." + "ProcSetSizeField" + ".txt");
            System.IO.StreamReader reader = new System.IO.StreamReader(file);
            return reader.ReadToEnd();
        }
        #endregion

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (cbbListData.Text.Trim() == "")
            {
                MessageBox.Show("Không có bộ số liệu");
            }
            else
            {
                // Matches the name in every table the connection can see, ordered by
                // character_maximum_length ascending; the result opens in FrmQuery.
                string cmm = "select table_name, column_name, column_default, is_nullable, data_type, character_maximum_length, character_octet_length  from information_schema.columns where column_name = '" + txtfieldName.Text.Trim().Replace("'", "''") + "' order by character_maximum_length";
                DataSet da = C_Data.GetDataQuery(cmm, cbbListData.Text);
                if (da == null) return;
                FrmQuery frm = new FrmQuery();
                frm.Tb = da.Tables[0];
                frm.Show();
            }
        }

        private void txtSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int count = -1;
            // If an edit leaves text that is not an int, the span inserted by the first change is
            // removed. For example, typing "a" after "5" gives offset 1 and length 1, which
            // restores "5". Clearing the box also fails the parse, but its added length is 0, so
            // nothing is removed.
            if (!int.TryParse(tb.Text, out count))
            {
                TextChange change = e.Changes.ElementAt(0);
                int addLen = change.AddedLength;
                int offsetAdd = change.Offset;
                tb.Text = tb.Text.Remove(offsetAdd, addLen);
            }
        }

    }
}
