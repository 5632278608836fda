/*
 * Lets the user load report rows from the dmbc table with a typed WHERE clause, then export them.
 * Button_Click fills the shared tbDmbc table and binds it to the grid. Button_Click_1 reads that
 * same table, so it only has rows to export after a search. The export writes each row's rpt_data
 * bytes to a file under the chosen folder on thread-pool workers and waits for all of them. It
 * then gets INSERT statements for those ids from sp_generate_inserts and saves them to query.sql
 * in that folder, after a DELETE on their ma_file values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;

namespace ManageFile
{
    /// <summary>
    /// Interaction logic for FrmGetdmbc.xaml
    /// </summary>
    public partial class FrmGetdmbc : Window
    {
        /// <summary>
        /// Shared by both handlers: the search fills it, and the export reads its rows by index,
        /// including from worker threads.
        /// </summary>
        public System.Data.DataTable tbDmbc = new System.Data.DataTable();
        public string listid = "";
        public FrmGetdmbc()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty box becomes 1=1, so every row is returned; otherwise the trimmed text is
            // used as the whole WHERE clause.
            string filter = txtFilter.Text.Trim().Equals("") ? "1=1" : txtFilter.Text.Trim();

            string sql = "SELECT id,ma_file,mau,lan,report,caption,rpt_data from dmbc where " + filter;
            SqlConnection sqlC = new SqlConnection(App.M_Connect_String);
            try
            {
                sqlC.Open();
                SqlCommand sqlCm = new SqlCommand(sql, sqlC);
                SqlDataAdapter da = new SqlDataAdapter(sqlCm);
                // Cleared first so a repeated search replaces the previous result instead of
                // appending to it.
                tbDmbc.Clear();
                da.Fill(tbDmbc);
                if (tbDmbc.Rows.Count == 0)
                {
                    MessageBox.Show("Không tìm thấy báo cáo đáp ứng yêu cầu");
                    return;

                }

                gridDmbc.DataSource = tbDmbc.DefaultView;


            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            tbDmbc.AcceptChanges();
            if (tbDmbc.Rows.Count == 0)
            {
                MessageBox.Show("Không tìm thấy báo cáo đáp ứng yêu cầu");
                return;
            }

            int toltal_doc = tbDmbc.Rows.Count;
            // One event per row. Each worker sets its own event, and the loop below blocks until
            // all of them are set.
            ManualResetEvent[] doneEvents = new ManualResetEvent[toltal_doc];
            // Appends a backslash when it is missing, so C:\out becomes C:\out\ before file names
            // are joined to it.
            string rootPath = txtPath.Text.EndsWith("\\") ? txtPath.Text : txtPath.Text + "\\";
            string listId = "", sql_Delete = "";

            for (int index = 0; index < toltal_doc; index++)
            {
                // Copies the loop index so each queued lambda captures its own row number, not the
                // value index has when the worker runs.
                int current = index;
                // Both lists start with a leading comma that Substring(1) strips later; ids 3 and
                // 7 give ",3,7", then "3,7". Quotes in ma_file are doubled for the SQL literal.
                listId += "," + tbDmbc.Rows[index]["id"].ToString();
                sql_Delete += ",'" + tbDmbc.Rows[index]["ma_file"].ToString().Replace("'", "''") + "'";

                doneEvents[index] = new ManualResetEvent(false);

                ThreadPool.QueueUserWorkItem(
                    (s) =>
                    {
                        try
                        {
                            DataRow row = tbDmbc.Rows[current];
                            string path = rootPath + App.GetPathTemplateReport(row);

                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

                            Byte[] bytes = (Byte[])row["rpt_data"];
                            FileStream fs = new FileStream(path, FileMode.Create);
                            fs.Write(bytes, 0, bytes.Length);
                            fs.Close();
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        // Set outside the try so the wait below still ends when writing this file
                        // failed.
                        doneEvents[current].Set();
                    });


            }
            foreach (ManualResetEvent doneEvent in doneEvents)
            {
                doneEvent.WaitOne();
            }

            SqlConnection sqlC = new SqlConnection(App.M_Connect_String);
            try
            {
                sqlC.Open();
                SqlCommand sqlCm = new SqlCommand("sp_generate_inserts", sqlC);
                sqlCm.CommandType = CommandType.StoredProcedure;
                sqlCm.Parameters.AddWithValue("@table_name", "dmbc");
                sqlCm.Parameters.AddWithValue("@from", "from dmbc where id IN (" + listId.Substring(1) + ")");
                sqlCm.Parameters.AddWithValue("@cols_to_exclude", txtexclude.Text);
                SqlDataAdapter da = new SqlDataAdapter(sqlCm);
                System.Data.DataTable tb = new System.Data.DataTable();
                da.Fill(tb);

                // Slot 0 holds the DELETE, so generated rows shift up by one; running the script
                // first removes rows with those ma_file values before reinserting them.
                string[] arrScript = new string[tb.Rows.Count + 1];
                arrScript[0] = "DELETE FROM dmbc where ma_file IN (" + sql_Delete.Substring(1) + ");";
                for (int i = 0; i < tb.Rows.Count; i++)
                {

                    arrScript[i + 1] = tb.Rows[i][0].ToString();
                }

                string pathquery = rootPath + "query.sql";
                File.WriteAllLines(pathquery, arrScript);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            // Shown even after an error was reported above.
            MessageBox.Show("Đã xong");
        }
    }
}
