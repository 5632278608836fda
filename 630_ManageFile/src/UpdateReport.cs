/*
 * Rewrites report layouts that are stored as bytes in the rpt_data column of dmbc. The update
 * routines read the matching rows and write each layout to a temp file. They load it into an
 * XtraReport, change it by walking its control tree recursively, and save it back to the file. The
 * saved bytes and their MD5 hash are then written to the database. Each row's work runs on the
 * thread pool and signals its own ManualResetEvent, so the caller blocks until every row is done
 * before anything is written. InsertTT200 instead copies rows, edits them through the DataTable
 * overload of FixTextReport and bulk-inserts the copies. SearchReport scans layout files on disk
 * and writes what it finds to a text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using DevExpress.XtraReports.UI;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;

namespace ManageFile
{
    partial class UpdateReport
    {
        #region Fix text report
        /// <summary>
        /// Replaces old text with new text in the labels and table cells of every dmbc row that has
        /// a layout and mau_tu_in = 0, then updates those rows in place by id. It runs in two
        /// phases: parallel layout edits into tbFileUploading, then sequential UPDATEs on one
        /// connection. Errors are shown as message boxes and are not thrown to the caller.
        /// </summary>
        public static void FixTextReport(string[] _oldText, string _newText)
        {
            // This connection is used only for the read. It is closed before the workers start,
            // and the writes use a separate connection.
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                // The same selection is used by UpdateCenterSo_ct and FixHeightReports, so all
                // three routines touch the same set of rows.
                cmd.CommandText = "SELECT * from dmbc where rpt_data is not null AND mau_tu_in = 0";
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();

                da.Fill(ds);
                DataTable tbFileGetVersion = new DataTable();
                DataTable tbFileUploading = new DataTable();
                tbFileGetVersion = ds.Tables[0];
                // Clone copies only the schema, so tbFileUploading starts empty with the same
                // columns in the same order. That lets the ItemArray copy in the worker line up
                // column for column.
                tbFileUploading = tbFileGetVersion.Clone();
                conn.Close();

                // There is one event per source row. With zero rows the array is empty, the wait
                // loop returns at once and no update runs.
                ManualResetEvent[] doneEvents = new ManualResetEvent[tbFileGetVersion.Rows.Count];
                // GetTempPath ends with a directory separator, so appending a file name gives a
                // file directly in the temp folder.
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                {
                    // Copies the loop variable so each lambda captures its own index rather than
                    // the single i shared by all iterations.
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            DataRow row = tbFileGetVersion.Rows[index];

                            // The temp file is named after the row index, for example row 3 gives
                            // "3.rpt". Names differ per row within one call, so parallel workers
                            // never write the same file.
                            string outPath = rootPath + index.ToString() + ".rpt";
                            // Creates the temp folder if it does not exist; if it already exists,
                            // nothing happens.
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                            // The query excludes null rpt_data, so this cast sees the stored byte
                            // array.
                            byte[] rpt_data = (byte[])row["rpt_data"];
                            // FileMode.Create overwrites any file of the same name left by an
                            // earlier run.
                            FileStream fs = new FileStream(outPath, FileMode.Create);
                            fs.Write(rpt_data, 0, rpt_data.Length);
                            // The stream is closed before LoadLayout so all bytes are on disk when
                            // the layout is read.
                            fs.Close();
                            XtraReport Mrpt = new XtraReport();
                            Mrpt.LoadLayout(outPath);
                            // The edit is done in memory. SaveLayout then overwrites the same temp
                            // file, and that file is what gets hashed and read back below.
                            SetTextControl(Mrpt, _oldText, _newText);
                            Mrpt.SaveLayout(outPath);

                            // DataTable is not safe for concurrent writes, so the lock serializes
                            // NewRow and Rows.Add across the workers.
                            lock (tbFileUploading)
                            {
                                DataRow r = tbFileUploading.NewRow();
                                // Copies every column, including id, so the later UPDATE can find
                                // the original row. Only hash_code and rpt_data are then replaced.
                                r.ItemArray = row.ItemArray;
                                // The hash is taken from the saved file, so it matches the bytes
                                // stored alongside it.
                                r["hash_code"] = App.GetMD5HashFromFile(outPath);
                                r["rpt_data"] = App.ReadBinFileToBytes(outPath);
                                tbFileUploading.Rows.Add(r);
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failing row shows its message from a pool thread and is left out
                            // of tbFileUploading, so its database row stays unchanged.
                            MessageBox.Show(ex.Message);
                        }

                        // Set is called after the try/catch, so the event is released even when
                        // the row failed. Without this, the wait below would never return.
                        doneEvents[index].Set();
                    });
                }
                // Blocks until every worker has signalled. Only then is tbFileUploading complete,
                // which is why it is read afterwards without the lock.
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();
                // Rows were added in completion order, not source order. Each UPDATE is keyed by
                // id, so the order does not matter.
                if (tbFileUploading.Rows.Count > 0)
                {
                    using (var dbConnection = new SqlConnection(App.M_Connect_String))
                    {
                        dbConnection.Open();

                        //Update file
                        for (int i = 0; i < tbFileUploading.Rows.Count; i++)
                        {
                            int key = i;
                            DataRow currenRow = tbFileUploading.Rows[key];
                            string hash_code = currenRow["hash_code"].ToString();
                            byte[] rpt_data = (byte[])currenRow["rpt_data"];

                            try
                            {
                                // Reopens the connection if it is closed before running the
                                // command.
                                if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
                                cmd = new SqlCommand();
                                // Only the layout and its hash change; every other column of the
                                // row is left as it is.
                                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                cmd.Parameters.Add("@rpt_data", System.Data.SqlDbType.Image).Value = rpt_data;
                                cmd.Parameters.Add("@hash_code", System.Data.SqlDbType.VarChar).Value = hash_code;
                                // The id is passed as text into an Int-typed parameter and
                                // converted when the command runs.
                                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = currenRow["id"].ToString();
                                cmd.Connection = dbConnection;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A failed update shows its message and the loop moves on to the
                                // next row, so earlier updates stay committed.
                                MessageBox.Show(ex.Message);
                            }
                        }
                        dbConnection.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                // This outer catch covers both the read phase and the upload phase.
                MessageBox.Show(ex.Message);
            }
            // The completion message is shown in every case, including after an error was
            // reported.
            MessageBox.Show("Hoàn thành!");
        }
        /// <summary>
        /// Edits the rpt_data and hash_code of the given table's rows in place and returns the same
        /// table object; it does not touch the database. InsertTT200 calls it four times in a row,
        /// and each call loads the bytes stored by the one before. A row that fails keeps its
        /// previous bytes and hash.
        /// </summary>
        public static DataTable FixTextReport(DataTable tbSource, string[] _oldText, string _newText)
        {
            
            try
            {
                // With zero rows the event array is empty and the table is returned unchanged.
                ManualResetEvent[] doneEvents = new ManualResetEvent[tbSource.Rows.Count];
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < tbSource.Rows.Count; i++)
                {
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            DataRow row = tbSource.Rows[index];

                            // Successive calls reuse the same file names. This does not clash,
                            // because each call waits for all of its workers before it returns.
                            string outPath = rootPath + index.ToString() + ".rpt";
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                            byte[] rpt_data = (byte[])row["rpt_data"];
                            FileStream fs = new FileStream(outPath, FileMode.Create);
                            fs.Write(rpt_data, 0, rpt_data.Length);
                            fs.Close();
                            XtraReport Mrpt = new XtraReport();
                            Mrpt.LoadLayout(outPath);
                            SetTextControl(Mrpt, _oldText, _newText);
                            Mrpt.SaveLayout(outPath);

                            // Locks the source table itself so that writes to its rows from
                            // different workers do not overlap.
                            lock (tbSource)
                            {
                                // Writes back to the row at the same index the worker read from,
                                // so each edited layout stays with its own row.
                                tbSource.Rows[index]["hash_code"] = App.GetMD5HashFromFile(outPath);
                                tbSource.Rows[index]["rpt_data"] = App.ReadBinFileToBytes(outPath);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        doneEvents[index].Set();
                    });
                }
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // The returned table is tbSource itself, not a copy.
            return tbSource;
        }
        /// <summary>
        /// Walks the control tree depth first: it recurses into any control that has children, then
        /// tests labels and table cells. A control matches when its trimmed text contains an old
        /// text, ignoring case and surrounding spaces. On a match it replaces the old text as
        /// given, then its all-lower form, then its all-upper form. For example, old text "Abc" and
        /// control text "x ABC y" pass the test, and the third Replace turns it into "x NEW y" when
        /// the new text is "NEW".
        /// </summary>
        private static void SetTextControl(Object parent_control, String[] _oldText, String _newText)
        {
            // At the top level the report's Controls are its bands, and the labels and tables sit
            // inside them.
            foreach (XRControl control in (parent_control as XRControl).Controls)
            {
                // Recurses before testing the control, so cells nested in rows and tables are
                // reached.
                if (control.Controls.Count > 0) SetTextControl(control, _oldText, _newText);
                // GetType().Equals matches the exact type only; subclasses of XRLabel or
                // XRTableCell are not edited.
                if (control.GetType().Equals(typeof(XRLabel)) || control.GetType().Equals(typeof(XRTableCell)))
                {
                    foreach (string item in _oldText)
                        if (control.Text.Trim().ToLower().Contains(item.Trim().ToLower()))
                        {
                            control.Text = control.Text.Trim().Replace(item, _newText);
                            control.Text = control.Text.Trim().Replace(item.ToLower(), _newText);
                            control.Text = control.Text.Trim().Replace(item.ToUpper(), _newText);
                        }
                }
            }
        }
        #endregion

        #region TT200/2014
        /// <summary>
        /// Copies the dmbc rows whose ma_file is in the given list and whose caption contains the
        /// given text. In the copies it rewrites the captions, appends "_TT200" to report, sets
        /// nd51 to 0 and replaces four text pairs in the layouts. The copies are then bulk-inserted
        /// as new rows, and the source rows are not modified.
        /// </summary>
        public static void InsertTT200(string listMa_file, String rootfilecontain)
        {
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                // Each parsed value is bound to its own parameter instead of being pasted into the
                // SQL.
                List<string> maFiles = ParseValueList(listMa_file);
                string[] maFileParams = new string[maFiles.Count];
                for (int i = 0; i < maFiles.Count; i++)
                {
                    // Parameter names follow the position, so the list "'A', 'B'" gives
                    // "IN(@ma_file0, @ma_file1)". A null or empty list leaves the IN list empty,
                    // the query fails, and the outer catch shows the error.
                    maFileParams[i] = "@ma_file" + i.ToString();
                    cmd.Parameters.AddWithValue(maFileParams[i], maFiles[i]);
                }
                // The wildcards are joined to the parameter on the server. Because of that, a null
                // rootfilecontain becomes "" and the pattern "%%" matches every non-null caption.
                cmd.CommandText = "SELECT * from dmbc where rpt_data is not null AND ma_file IN(" + string.Join(", ", maFileParams) + ") AND caption LIKE N'%' + @rootfilecontain + N'%'";
                cmd.Parameters.AddWithValue("@rootfilecontain", rootfilecontain ?? "");
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                DataTable rootData = new DataTable();
                DataTable dtSource = new DataTable();
                rootData = ds.Tables[0];
                // Copy takes both schema and rows, so edits to dtSource leave rootData unchanged.
                dtSource = rootData.Copy();
                foreach (DataRow newRow in dtSource.Rows)
                {
                    newRow["caption"] = newRow["caption"].ToString().Replace("QĐ 15/2006", "TT 200/2014");
                    newRow["caption2"] = newRow["caption2"].ToString().Replace("Decision no.15/2006", "Circular no. 200/2014");
                    // For example, report "ABC " becomes "ABC_TT200" after the trim.
                    newRow["report"] = newRow["report"].ToString().Trim() + "_TT200";
                    newRow["nd51"] = 0;
                }
                // The read connection is closed before the slow layout edits begin.
                conn.Close();

                // The four passes each run over the whole table. Each pass reloads the layout
                // bytes stored by the previous pass, so the replacements accumulate.
                dtSource = FixTextReport(dtSource, new string[] { "(Ban hành theo QĐ số: 15/2006/QĐ - BTC", "(Ban hành theo QĐ số 15/2006/QĐ-BTC" }, "(Ban hành theo Thông tư số 200/2014/TT-BTC");
                dtSource = FixTextReport(dtSource, new string[] { "ngày 20/03/2006 của Bộ trưởng BTC)", "ngày 20/03/2006 của Bộ Trưởng BTC)" }, "Ngày 22/12/2014 của Bộ Tài chính)");
                dtSource = FixTextReport(dtSource, new string[] { "(According to Decission No. 15/2006/QĐ - BTC", "(According to Decision No. 15/2006/QĐ-BTC" }, "(According to Circular No. 200/2014/TT-BTC");
                dtSource = FixTextReport(dtSource, new string[] { "Dated March 20th 2006 of the Ministry of Finance)", "dated March 20th 2006 of the Ministry of Finance)" }, "dated Dec 22nd 2014 of the Ministry of Finance)");
                // When no rows match, nothing is inserted but the completion message is still
                // shown.
                if (dtSource.Rows.Count > 0)
                {
                    using (var dbConnection = new SqlConnection(App.M_Connect_String))
                    {
                        dbConnection.Open();
                        // SqlBulkCopy only inserts rows, so the copies are added next to the
                        // originals rather than replacing them.
                        System.Data.SqlClient.SqlBulkCopy bulk = new SqlBulkCopy(dbConnection);
                        bulk.DestinationTableName = "dmbc";
                        foreach (DataColumn col in dtSource.Columns)
                        {
                            // id is left out of the mapping so the copies do not carry the source
                            // rows' ids. Columns are mapped by name, so every other column of the
                            // copy must exist in dmbc under the same name.
                            if (!col.ColumnName.Equals("id")) bulk.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                        }
                        bulk.WriteToServer(dtSource);
                        bulk.Close();
                        dbConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            MessageBox.Show("Hoàn thành!");
        }
        /// <summary>
        /// Splits a comma-separated list into values. A quoted item may have an N prefix, and a
        /// doubled quote inside it stands for one quote. An unquoted item runs to the next comma
        /// and is trimmed. For example, "N'A''B', C , 'D'" gives A'B, C and D. Null or empty input
        /// gives an empty list.
        /// </summary>
        private static List<string> ParseValueList(string list)
        {
            List<string> items = new List<string>();
            if (list == null) return items;
            // The first alternative captures the inside of a quoted item in group 1. The second
            // matches unquoted text starting at a character that is not a comma or whitespace.
            foreach (Match m in Regex.Matches(list, @"N?'((?:[^']|'')*)'|[^,\s][^,]*"))
                items.Add(m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : m.Value.Trim());
            return items;
        }
        #endregion

        #region UpdateCenterSo_ct
        /// <summary>
        /// Follows the same read, parallel edit and update-by-id pipeline as FixTextReport, but
        /// centres document-number cells through SetControls. Unlike the other update routines it
        /// shows no completion message.
        /// </summary>
        public static void UpdateCenterSo_ct()
        {
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "SELECT * from dmbc where rpt_data is not null AND mau_tu_in = 0";
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();

                da.Fill(ds);
                DataTable tbFileGetVersion = new DataTable();
                DataTable tbFileUploading = new DataTable();
                tbFileGetVersion = ds.Tables[0];
                tbFileUploading = tbFileGetVersion.Clone();
                conn.Close();

                ManualResetEvent[] doneEvents = new ManualResetEvent[tbFileGetVersion.Rows.Count];
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                {
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            DataRow row = tbFileGetVersion.Rows[index];

                            string outPath = rootPath + index.ToString() + ".rpt";
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                            byte[] rpt_data = (byte[])row["rpt_data"];
                            FileStream fs = new FileStream(outPath, FileMode.Create);
                            fs.Write(rpt_data, 0, rpt_data.Length);
                            fs.Close();
                            XtraReport Mrpt = new XtraReport();
                            Mrpt.LoadLayout(outPath);
                            // Changes alignment only; the layout is then saved and uploaded
                            // exactly as in the other routines.
                            SetControls(Mrpt);
                            Mrpt.SaveLayout(outPath);

                            lock (tbFileUploading)
                            {
                                DataRow r = tbFileUploading.NewRow();
                                r.ItemArray = row.ItemArray;
                                r["hash_code"] = App.GetMD5HashFromFile(outPath);
                                r["rpt_data"] = App.ReadBinFileToBytes(outPath);
                                tbFileUploading.Rows.Add(r);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        doneEvents[index].Set();
                    });
                }
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();
                if (tbFileUploading.Rows.Count > 0)
                {
                    using (var dbConnection = new SqlConnection(App.M_Connect_String))
                    {
                        dbConnection.Open();

                        //Update file
                        for (int i = 0; i < tbFileUploading.Rows.Count; i++)
                        {
                            int key = i;
                            DataRow currenRow = tbFileUploading.Rows[key];
                            string hash_code = currenRow["hash_code"].ToString();
                            byte[] rpt_data = (byte[])currenRow["rpt_data"];

                            try
                            {
                                if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
                                cmd = new SqlCommand();
                                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                cmd.Parameters.Add("@rpt_data", System.Data.SqlDbType.Image).Value = rpt_data;
                                cmd.Parameters.Add("@hash_code", System.Data.SqlDbType.VarChar).Value = hash_code;
                                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = currenRow["id"].ToString();
                                cmd.Connection = dbConnection;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        dbConnection.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Walks the control tree depth first. For each table cell it checks every data binding,
        /// and if a Text binding's data member ends with SO_CT or SO_CT0 (after trimming, ignoring
        /// case), it sets the cell to MiddleCenter. For example, the member "Detail.so_ct0" becomes
        /// "DETAIL.SO_CT0", which ends with SO_CT0, so the cell is centred.
        /// </summary>
        private static void SetControls(Object parent_control)
        {
            XtraReport Mrpt;
            if (parent_control.GetType().FullName.Equals("DevExpress.XtraReports.UI.XtraReport"))
            {
                Mrpt = parent_control as XtraReport;
            }
            foreach (XRControl control in (parent_control as XRControl).Controls)
            {
                if (control.Controls.Count > 0) SetControls(control);
                if (control.GetType().Equals(typeof(XRTableCell)))
                {
                    // All bindings are checked, and any one that matches is enough to centre the
                    // cell.
                    for (int i = 0; i < control.DataBindings.Count; i++)
                    {
                        var binding = control.DataBindings[i];
                        var dm = binding.DataMember;
                        // Both suffixes are needed, because a member ending in SO_CT0 does not end
                        // with SO_CT.
                        if (binding.PropertyName.Equals("Text") && (binding.DataMember.Trim().ToUpper().EndsWith("SO_CT") || binding.DataMember.Trim().ToUpper().EndsWith("SO_CT0")))
                        {
                            control.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
                        }
                    }
                }
            }

        }
        #endregion

        #region Fix height
        /// <summary>
        /// Follows the same read, parallel edit and update-by-id pipeline as FixTextReport, with
        /// SetHeightControl applying the given height and standard fonts.
        /// </summary>
        public static void FixHeightReports(float Height)
        {
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "SELECT * from dmbc where rpt_data is not null AND mau_tu_in = 0";
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                DataTable tbFileGetVersion = new DataTable();
                DataTable tbFileUploading = new DataTable();
                tbFileGetVersion = ds.Tables[0];
                tbFileUploading = tbFileGetVersion.Clone();
                conn.Close();

                ManualResetEvent[] doneEvents = new ManualResetEvent[tbFileGetVersion.Rows.Count];
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                {
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            DataRow row = tbFileGetVersion.Rows[index];

                            string outPath = rootPath + index.ToString() + ".rpt";
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                            byte[] rpt_data = (byte[])row["rpt_data"];
                            FileStream fs = new FileStream(outPath, FileMode.Create);
                            fs.Write(rpt_data, 0, rpt_data.Length);
                            fs.Close();
                            XtraReport Mrpt = new XtraReport();
                            Mrpt.LoadLayout(outPath);
                            SetHeightControl(Mrpt, Height);
                            Mrpt.SaveLayout(outPath);

                            lock (tbFileUploading)
                            {
                                DataRow r = tbFileUploading.NewRow();
                                r.ItemArray = row.ItemArray;
                                r["hash_code"] = App.GetMD5HashFromFile(outPath);
                                r["rpt_data"] = App.ReadBinFileToBytes(outPath);
                                tbFileUploading.Rows.Add(r);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        doneEvents[index].Set();
                    });
                }
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();
                if (tbFileUploading.Rows.Count > 0)
                {
                    using (var dbConnection = new SqlConnection(App.M_Connect_String))
                    {
                        dbConnection.Open();

                        //Update file
                        for (int i = 0; i < tbFileUploading.Rows.Count; i++)
                        {
                            int key = i;
                            DataRow currenRow = tbFileUploading.Rows[key];
                            string hash_code = currenRow["hash_code"].ToString();
                            byte[] rpt_data = (byte[])currenRow["rpt_data"];

                            try
                            {
                                if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
                                cmd = new SqlCommand();
                                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                cmd.Parameters.Add("@rpt_data", System.Data.SqlDbType.Image).Value = rpt_data;
                                cmd.Parameters.Add("@hash_code", System.Data.SqlDbType.VarChar).Value = hash_code;
                                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = currenRow["id"].ToString();
                                cmd.Connection = dbConnection;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        dbConnection.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            MessageBox.Show("Hoàn thành!");
        }
        /// <summary>
        /// Walks the control tree depth first over labels, table cells and checkboxes. Title
        /// controls are skipped entirely. Company-header and signer controls get Arial 10. Every
        /// other control gets Arial 9 unless its tag contains "ns", and then has its height
        /// changed. Labels and checkboxes take the given height. A cell whose first child is an
        /// XRTable makes its row as tall as that table. A cell with no children makes its row the
        /// given height.
        /// </summary>
        private static void SetHeightControl(Object parent_control, float height)
        {
            foreach (XRControl control in (parent_control as XRControl).Controls)
            {
                if (control.Controls.Count > 0) SetHeightControl(control, height);
                if (control.GetType().Equals(typeof(XRLabel)) || control.GetType().Equals(typeof(XRTableCell)) || control.GetType().Equals(typeof(XRCheckBox)))
                {
                    // Names are compared exactly after lowercasing, while tags are matched by
                    // containment, so a tag that merely contains "lbltitle" also skips the
                    // control.
                    if (control.Name.ToLower().Equals("lbltitle") || control.Name.ToLower().Equals("lbltitle2") || control.Tag.ToString().ToLower().Contains("lbltitle") || control.Tag.ToString().ToLower().Contains("lbltitle2"))
                    {
                        continue;
                    }
                    // The names with a trailing "2" are the forms that SetNameControls produces.
                    if (control.Name.ToLower().Equals("lblten_ktt") || control.Name.ToLower().Equals("lblten_ktt2") || control.Tag.ToString().ToLower().Contains("lblten_ktt") || control.Tag.ToString().ToLower().Contains("lblten_ktt2") ||
                 control.Name.ToLower().Equals("lblten_gd") || control.Name.ToLower().Equals("lblten_gd2") || control.Tag.ToString().ToLower().Contains("lblten_gd") || control.Tag.ToString().ToLower().Contains("lblten_gd2") ||
                 control.Name.ToLower().Equals("lblten_cty") || control.Name.ToLower().Equals("lblten_cty2") || control.Tag.ToString().ToLower().Contains("lblten_cty") || control.Tag.ToString().ToLower().Contains("lblten_cty") ||
                 control.Name.ToLower().Equals("lbldia_chi") || control.Name.ToLower().Equals("lbldia_chi2") || control.Tag.ToString().ToLower().Contains("lbldia_chi") || control.Tag.ToString().ToLower().Contains("lbldia_chi2"))
                    {
                        // Only the family and size change; the control's existing font style
                        // (bold, italic and so on) is kept.
                        control.Font = new System.Drawing.Font("Arial", 10f, control.Font.Style);
                    }
                    else
                    {
                        // The "ns" test uses containment, so any tag containing those letters
                        // keeps its font; the height is still set below.
                        if (!control.Tag.ToString().ToLower().Contains("ns"))
                            control.Font = new System.Drawing.Font("Arial", 9f, control.Font.Style);
                        if (control.GetType().Equals(typeof(XRLabel)) || control.GetType().Equals(typeof(XRCheckBox)))
                        {
                            control.HeightF = height;
                        }
                        else if (control.GetType().Equals(typeof(XRTableCell)))
                        {
                            if (control.Controls.Count > 0)
                            {
                                // Only the first child is checked; a cell whose first child is not
                                // a table is left unchanged.
                                if (control.Controls[0].GetType().Equals(typeof(XRTable)))
                                {
                                    // A cell's parent is its table row, so the whole row is sized
                                    // to match the nested table.
                                    control.Parent.HeightF = control.Controls[0].HeightF;
                                }
                            }
                            else
                            {
                                // Sets the row height rather than the cell height, because cells
                                // in a row share the row's height.
                                control.Parent.HeightF = height;
                            }

                        }
                    }
                }
            }
        }

        #endregion

        #region Fix name reports
        /// <summary>
        /// Follows the same read, parallel edit and update-by-id pipeline as FixTextReport, limited
        /// to rows whose report contains "SUB". Each layout's top margin band is set to zero
        /// height, and no completion message is shown.
        /// </summary>
        public static void FixNameReport()
        {
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "SELECT * from dmbc where rpt_data is not null AND mau_tu_in = 0 and report like '%SUB%'";
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();

                da.Fill(ds);
                DataTable tbFileGetVersion = new DataTable();
                DataTable tbFileUploading = new DataTable();
                tbFileGetVersion = ds.Tables[0];
                tbFileUploading = tbFileGetVersion.Clone();
                conn.Close();

                ManualResetEvent[] doneEvents = new ManualResetEvent[tbFileGetVersion.Rows.Count];
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < tbFileGetVersion.Rows.Count; i++)
                {
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            DataRow row = tbFileGetVersion.Rows[index];

                            string outPath = rootPath + index.ToString() + ".rpt";
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                            byte[] rpt_data = (byte[])row["rpt_data"];
                            FileStream fs = new FileStream(outPath, FileMode.Create);
                            fs.Write(rpt_data, 0, rpt_data.Length);
                            fs.Close();
                            XtraReport Mrpt = new XtraReport();
                            Mrpt.LoadLayout(outPath);
                            FixTopMarginReport(Mrpt);
                            Mrpt.SaveLayout(outPath);

                            lock (tbFileUploading)
                            {
                                DataRow r = tbFileUploading.NewRow();
                                r.ItemArray = row.ItemArray;
                                r["hash_code"] = App.GetMD5HashFromFile(outPath);
                                r["rpt_data"] = App.ReadBinFileToBytes(outPath);
                                tbFileUploading.Rows.Add(r);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        doneEvents[index].Set();
                    });
                }
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();
                if (tbFileUploading.Rows.Count > 0)
                {
                    using (var dbConnection = new SqlConnection(App.M_Connect_String))
                    {
                        dbConnection.Open();

                        //Update file
                        for (int i = 0; i < tbFileUploading.Rows.Count; i++)
                        {
                            int key = i;
                            DataRow currenRow = tbFileUploading.Rows[key];
                            string hash_code = currenRow["hash_code"].ToString();
                            byte[] rpt_data = (byte[])currenRow["rpt_data"];

                            try
                            {
                                if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
                                cmd = new SqlCommand();
                                cmd.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code WHERE id = @id";
                                cmd.Parameters.Add("@rpt_data", System.Data.SqlDbType.Image).Value = rpt_data;
                                cmd.Parameters.Add("@hash_code", System.Data.SqlDbType.VarChar).Value = hash_code;
                                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = currenRow["id"].ToString();
                                cmd.Connection = dbConnection;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        dbConnection.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A SUB layout prints inside a band of its parent report, so its top margin band (whose
        /// height is the layout's top margin) is set to no height. The band is found by its type
        /// name, as the fixes here find the report by its type name.
        /// </summary>
        private static void FixTopMarginReport(XtraReport Mrpt)
        {
            foreach (Band band in Mrpt.Bands)
                if (band.GetType().Name.Equals("TopMarginBand")) band.HeightF = 0;
        }
        /// <summary>
        /// Renames four labels to their "2"-suffixed names. The switch compares names exactly and
        /// with case, so "lblTen_cty" becomes "lblTen_cty2", but "lblten_cty" is not matched.
        /// </summary>
        private static void SetNameControls(Object parent_control)
        {
            XtraReport Mrpt;
            if (parent_control.GetType().FullName.Equals("DevExpress.XtraReports.UI.XtraReport"))
            {
                Mrpt = parent_control as XtraReport;
            }
            foreach (XRControl control in (parent_control as XRControl).Controls)
            {
                if (control.Controls.Count > 0) SetNameControls(control);
                if (control.GetType().Equals(typeof(XRLabel)))
                {
                    switch (control.Name)
                    {
                        case "lblten_ktt":
                            control.Name = "lblten_ktt2";
                            break;
                        case "lblTen_cty":
                            control.Name = "lblTen_cty2";
                            break;
                        case "lblDia_chi":
                            control.Name = "lblDia_chi2";
                            break;
                        case "lblten_gd":
                            control.Name = "lblten_gd2";
                            break;
                        default:
                            break;
                    }
                }
            }

        }

        #endregion

        #region search report
        /// <summary>
        /// Loads every .repx file under a fixed folder tree. For each layout whose paper is not A4,
        /// it finds the matching dmbc ma_file and then a three-level menu path from the command
        /// table. The collected lines are written to a fixed text file. Errors on a single file are
        /// swallowed, so that file is simply left out of the result.
        /// </summary>
        public static void SearchReport()
        {
            SqlConnection conn = new SqlConnection(App.M_Connect_String);
            // The file name is used as the whole LIKE pattern with no added wildcards, so any "_"
            // in it matches any one character.
            string query1 = "select top 1 ma_file from dmbc where report like @report";
            // Joins command to itself twice through menu_id0 = menu_id, going from a menu item to
            // its parent and grandparent. The result reads grandparent bar, parent bar, item bar,
            // then rep_file, separated by " -> ".
            string query2 = @"select c3.bar + ' -> ' + c2.bar + ' -> ' + c1.bar + ' -> ' + c1.rep_file 
                                from command c1, command c2, command c3 
                                where  c1.menu_id0 = c2.menu_id and c2.menu_id0 = c3.menu_id and c1.rep_file like @rep_file";
            try
            {
                List<String> lstResult = new List<string>();
                // The search covers all subfolders of the root.
                List<String> dsFile = GetFiles(@"D:\report\V", "*.repx", SearchOption.AllDirectories).ToList();
                ManualResetEvent[] doneEvents = new ManualResetEvent[dsFile.Count];
                string rootPath = System.IO.Path.GetTempPath();

                for (int i = 0; i < dsFile.Count; i++)
                {
                    int index = i;
                    doneEvents[index] = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            string item = dsFile[index];
                            FileInfo orderFiles = new FileInfo(item);
                            // Drops the last five characters, which is the ".repx" extension, so
                            // "ABC.repx" gives "ABC".
                            String file_name = orderFiles.Name.Substring(0, orderFiles.Name.Length - 5);
                            XtraReport rpt = new XtraReport();
                            rpt.LoadLayout(item);
                            // Layouts on A4 are skipped without any database lookup.
                            if (!rpt.PaperKind.Equals(System.Drawing.Printing.PaperKind.A4))
                            {
                                // Each worker opens its own connection instead of sharing one
                                // across threads.
                                SqlConnection connection = new SqlConnection(App.M_Connect_String);
                                connection.Open();
                                SqlCommand cmd = new SqlCommand();
                                cmd.Connection = connection;
                                cmd.CommandText = query1;
                                cmd.Parameters.AddWithValue("@report", file_name);
                                Object ma_file = cmd.ExecuteScalar();
                                // ExecuteScalar returns null when no row matches, and in that case
                                // the menu lookup is skipped.
                                if (ma_file != null)
                                {
                                    // The command is reused for the second query. @report stays in
                                    // its parameter list but query2 does not use it.
                                    cmd.CommandText = query2;
                                    cmd.Parameters.AddWithValue("@rep_file", ma_file.ToString().Trim());
                                    object result = cmd.ExecuteScalar();
                                    // Workers add to the list concurrently, so each add takes the
                                    // lock. The lines end up in completion order, not file order.
                                    if (result != null)
                                        lock (lstResult)
                                            lstResult.Add(result.ToString() + " -> " + file_name);

                                }
                                connection.Close();
                            }

                        }
                        catch (Exception)
                        {
                        }

                        // Set is called after the catch, so a failing file still releases the
                        // wait.
                        doneEvents[index].Set();
                    });
                }
                // Waits for every file to finish before writing, so the result list is complete.
                foreach (ManualResetEvent evt in doneEvents)
                    evt.WaitOne();

                // StreamWriter with a path overwrites any earlier result file.
                StreamWriter writer = new StreamWriter(@"d:\report_result.txt");
                foreach (String item in lstResult)
                    writer.WriteLine(item);
                writer.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Splits the filters on "|" and runs one search per filter, concatenating the results. For
        /// example, "*.repx|*.xml" runs two searches. A file that matches two filters appears
        /// twice.
        /// </summary>
        public static String[] GetFiles(String sourceFolder, String filters, System.IO.SearchOption searchOption)
        {
            return filters.Split('|').SelectMany(filter => System.IO.Directory.GetFiles(sourceFolder, filter, searchOption)).ToArray();
        }
        #endregion
    }

}
