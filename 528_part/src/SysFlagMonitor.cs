/*
 * Runs as a child process that reads one '|' separated message from the named pipe given as the
 * first argument, waits until the writer closes the pipe, and then does a database cleanup. The
 * message carries stt_rec, ma_ct and a connection string. RunCleanup looks up the table name and
 * procedure for ma_ct in dmct. If that record's sysflag is 'T', it sets the flag to 'P' and runs
 * the procedure. Errors are caught and passed to Log instead of being thrown.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Data;
using System.Data.SqlClient;

class SysFlagMonitor
{
    private static string LogFolder = "Logs";

    private static string LogFile => Path.Combine(LogFolder, $"{DateTime.Now:yyyy-MM-dd}.log");

    private static void Log(string message)
    {
    }

    static void Main(string[] args)
    {
        if (args.Length < 1)
        {
            Log("No pipe name provided, exiting.");
            return;
        }

        string pipeName = args[0];
        Log("Child started. Pipe: " + pipeName);

        try
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.In))
            {
                client.Connect();

                byte[] data = new byte[1024];
                // Only this first read, at most 1024 bytes, is taken as the message, and trailing
                // NUL characters are trimmed.
                int bytes = client.Read(data, 0, data.Length);
                string message = Encoding.UTF8.GetString(data, 0, bytes).TrimEnd('\0');

                Log("Data received: " + bytes + " bytes");
                string[] arr = message.Split('|');

                // If there are fewer than three fields, an IndexOutOfRangeException is thrown and
                // caught below. Fields after the third are ignored, so the connection string
                // cannot contain '|'.
                string stt_rec = arr[0];
                string ma_ct = arr[1];
                string sql_string = arr[2];

                byte[] buffer = new byte[1];
                // Read returns 0 only once the writer closes its end, so this blocks until the
                // parent disconnects and only then starts the cleanup.
                while (client.Read(buffer, 0, 1) > 0)
                {
                    Thread.Sleep(100);
                }

                RunCleanup(stt_rec, ma_ct, sql_string);
            }
        }
        catch (Exception ex)
        {
            Log("SysFlagMonitor failed: " + ex.Message);
        }
    }

    private static void RunCleanup(string stt_rec, string ma_ct, string sql_string)
    {
        Log("RunCleanup started for stt_rec=" + stt_rec + ", ma_ct=" + ma_ct);
        try
        {
            using (SqlConnection conn = new SqlConnection(sql_string))
            {
                conn.Open();
                string query = "select top 1 * from dmct WHERE ma_ct = @ma_ct";
                using (var cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@ma_ct", ma_ct);

                    using (var reader = cmd.ExecuteReader())
                    {
                        DataTable t = new DataTable();
                        t.Load(reader);
                        // Only the first dmct row is used. If there is no row, nothing runs, but
                        // completion is still logged.
                        DataRow row = t.Rows.Count > 0 ? t.Rows[0] : null;
                        if (row != null)
                        {
                            string m_phdbf = row["m_phdbf"].ToString().Trim();
                            try
                            {
                                string procedure = row["procedure"].ToString().Trim();

                                if(!string.IsNullOrEmpty(procedure) && !string.IsNullOrEmpty(m_phdbf))
                                {
                                    // The table name and the procedure text come from the dmct row
                                    // and are joined into the SQL, while stt_rec is bound as a
                                    // parameter. Because the check, the update and the call share
                                    // one batch, the procedure runs only when sysflag was 'T'.
                                    string sql = @"DECLARE @sysflag VARCHAR(3)
SELECT @sysflag = sysflag FROM " + m_phdbf + @" WHERE stt_rec = @stt_rec;
IF @sysflag = 'T'
BEGIN
	UPDATE " + m_phdbf + @" SET sysflag = 'P' WHERE stt_rec = @stt_rec;
	" + procedure + @";
END";


                                    using (var cmd2 = new SqlCommand(sql, conn))
                                    {
                                        cmd2.Parameters.AddWithValue("@stt_rec", stt_rec);
                                        int rows = cmd2.ExecuteNonQuery();
                                        Log($"RunCleanup: Updated {rows} rows in {m_phdbf} for stt_rec={stt_rec}");
                                    }
                                }
                            }
                            catch(Exception exi)
                            {
                                Log("RunCleanup error during update/execution: " + exi.Message);
                            }
                        }

                    }
                }
            }
            Log("RunCleanup completed successfully.");
        }
        catch (Exception ex)
        {
            Log("RunCleanup failed: " + ex.Message);
        }
    }
}
