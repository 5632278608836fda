/*
 * Shows the stored definition of a view or procedure from a chosen database, and can turn it into
 * an ALTER script that is then run against that database. The combo box is filled from
 * FrmMain.List_database when the window loads, and its text names the database used by every
 * C_Data call. button1 fetches the text through sp_helptext and shows it read-only with btOk
 * disabled. btSua fetches the same text, makes it editable, enables btOk and rewrites the CREATE
 * header. btOk then sends whatever the box holds to C_Data.ThucThi.
 */
using Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;

namespace Database
{
    /// <summary>
    /// Interaction logic for AlterViewStore.xaml
    /// </summary>
    public partial class AlterViewStore : Window
    {
        public AlterViewStore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps a repeated Loaded event from adding the database names twice.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data Cdata in FrmMain.List_database)
            {
                cbbListData.Items.Add(Cdata.Ten);
            }
        }

        private void btSetSize_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The box is cleared before the checks, so a failed check leaves it empty.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            richTextBox1.Document.Blocks.Clear();
            if (String.IsNullOrEmpty(cbbListData.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Không có bộ số liệu");
                return;
            }
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Chưa vào tên VIEW/PROC", "Error");
                txtName.Focus(); return;
            }
            try
            {
                string ss = "";
                // The name is bracket-quoted with any ] doubled, so a name typed as a]b becomes
                // [a]]b].
                string query = "exec sp_helptext [" + txtName.Text.Trim().Replace("]", "]]") + "]";
                DataSet result = C_Data.GetDataQuery(query, cbbListData.Text);
                // On a null result the read-only state and btOk are left as they were.
                if (result == null)
                    return;
                richTextBox1.IsReadOnly = true;
                // Disabling btOk stops this read-only view from being executed.
                btOk.IsEnabled = false;
                // The rows of the first result table are joined with no separator between them.
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    ss += row[0].ToString();
                }
                richTextBox1.Document.Blocks.Add(new Paragraph(new Run(ss)));
            }
            catch (Exception ec)
            {
                System.Windows.MessageBox.Show(ec.Message, "Erorr!");
            }
        }

        /// <summary>
        /// A TextRange from ContentStart to ContentEnd gives the plain text of the whole document,
        /// and that text is run against the database named in the combo box.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            TextRange textRange = new TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd);
            string ss = textRange.Text;
            C_Data.ThucThi(ss, true, cbbListData.Text);
        }

        /// <summary>
        /// Unlike button1, the database is checked before the box is cleared, so a missing database
        /// leaves the previous text in place.
        /// </summary>
        private void btSua_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(cbbListData.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Không có bộ số liệu");
                return;
            }
            richTextBox1.Document.Blocks.Clear();
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Chưa vào tên VIEW/PROC", "Error");
                txtName.Focus(); return;
            }
            try
            {
                string ss = "";
                string query = "exec sp_helptext [" + txtName.Text.Trim().Replace("]", "]]") + "]";
                DataSet result = C_Data.GetDataQuery(query, cbbListData.Text);
                if (result == null)
                    return;
                // The box becomes editable and btOk is enabled only after a non-null result.
                richTextBox1.IsReadOnly = false;
                btOk.IsEnabled = true;
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    ss += row[0].ToString();
                }
                // Searching is done on the upper-cased copy v so lower-case headers such as
                // "create view " also match, and the index found there is used to cut ss.
                string v = ss.ToUpper();
                // Each key ends in a space, so "CREATE PROCEDURE x" does not match key2, because
                // PROC is followed by E and not a space.
                string key1 = "CREATE PROCEDURE ";
                string key2 = "CREATE PROC ";
                string key3 = "CREATE VIEW ";
                string sql = "";
                string str = "";
                // The pass finds the earliest CREATE PROCEDURE, PROC or VIEW header in an upper-case
                // copy, takes the same span from the source text, and replaces it with a GO line and
                // ALTER. For example, "create proc" becomes "\r\nGO\r\n ALTER PROC". Only that
                // header is rewritten, so the loop ends after it.
                while (v.IndexOf(key1) >= 0 || v.IndexOf(key2) >= 0 || v.IndexOf(key3) >= 0)
                {
                    // vt stays -1 until a key is found, and i records the length of the key that
                    // matched.
                    int vt = -1;
                    int i = 0;
                    if (v.IndexOf(key1) >= 0)
                    {
                        vt = v.IndexOf(key1);
                        i = key1.Length;
                    }
                    // A later key replaces the current match only if it starts earlier: with a
                    // view header at 40 and a proc header at 10, vt ends as 10.
                    if (v.IndexOf(key2) >= 0 && (vt < 0 || v.IndexOf(key2) < vt))
                    {
                        vt = v.IndexOf(key2);
                        i = key2.Length;
                    }
                    if (v.IndexOf(key3) >= 0 && (vt < 0 || v.IndexOf(key3) < vt))
                    {
                        vt = v.IndexOf(key3);
                        i = key3.Length;
                    }
                    // sql holds the header in its original case. For example, "create view "
                    // becomes "\r\nGO\r\n ALTER VIEW ".
                    sql = ss.Substring(vt, i);
                    str = sql.ToUpper().Replace("CREATE ", "\r\nGO\r\n ALTER ");
                    // Only the header found is changed; later text is left as written.
                    ss = ss.Substring(0, vt) + str + ss.Substring(vt + i);
                    v = ss.ToUpper();
                    break;
                }
                // The first GO separator is removed so the script does not start with GO.
                int it = ss.IndexOf("\r\nGO\r\n");
                // When no header was found, no GO was inserted and the text is shown unchanged.
                if (it >= 0)
                    richTextBox1.Document.Blocks.Add(new Paragraph(new Run(ss.Remove(it,"\r\nGO\r\n".Length))));
                else
                    richTextBox1.Document.Blocks.Add(new Paragraph(new Run(ss)));
            }
            catch (Exception ec)
            {
                System.Windows.MessageBox.Show(ec.Message, "Erorr!");
            }
        }
    }
}
