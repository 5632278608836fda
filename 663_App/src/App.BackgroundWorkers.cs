using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalbeVan.vn.com.fast.active;

namespace App
{
    public partial class MainApplication : Application
    {
        private sealed class ExportContext
        {
            public DataRow[] Rows;
            public ManualResetEvent[] ResetEvents;
            public MainApplication Owner;
        }

        private sealed class ExportWorker
        {
            public ExportContext Context;
            public int RowIndex;

            /// <summary>
            /// Runs on a pool thread with one worker per row. RowIndex selects both the source row
            /// and the event this worker must signal.
            /// </summary>
            public void SaveRowImage(object state)
            {
                DataRow source = Context.Rows[RowIndex];
                // Images already present under the same three key values are skipped, so rerunning
                // the export adds no duplicate rows.
                try
                {
                    if (!JalroTra.StartupBase.SysObj.IsImageCached(source[StringTable.ReadString(17682)].ToString(), source[StringTable.ReadString(17691)].ToString(), source[StringTable.ReadString(17710)].ToString()))
                    {
                        // The key goes in as a parameter, so the stored value is never spliced
                        // into the SQL text.
                        SqlCommand command = new SqlCommand(StringTable.ReadString(17729) + "@imageKey");
                        command.Parameters.AddWithValue("@imageKey", source[StringTable.ReadString(17710)].ToString());
                        byte[] image = (byte[])JalroTra.StartupBase.ExecuteScalar(command);
                        DataRow newRow = Context.Owner.dataTable.NewRow();
                        newRow[StringTable.ReadString(17682)] = source[StringTable.ReadString(17682)].ToString();
                        newRow[StringTable.ReadString(17691)] = source[StringTable.ReadString(17691)].ToString();
                        newRow[StringTable.ReadString(17710)] = source[StringTable.ReadString(17710)].ToString();
                        newRow[StringTable.ReadString(13821)] = image;
                        Context.Owner.dataTable.Rows.Add(newRow);
                    }
                }
                catch (Exception ex)
                {
                    // A failure is shown and the worker goes on, so one bad image does not
                    // stop the other rows.
                    System.Windows.MessageBox.Show(StringTable.ReadString(17848) + ex.Message);
                }
                // Set this row's event on every path, including a failed load or an image already
                // cached, so code waiting on all ResetEvents is never left blocked.
                Context.ResetEvents[RowIndex].Set();
            }
        }

        private sealed class ProcessWatchdog
        {
            public Process WatchedProcess;
            public DispatcherTimer PollTimer;

            public void OnWatchdogTick(object sender, EventArgs e)
            {
                // Gives the process half a second to exit on its own before it is killed. The
                // timer is stopped after one tick, so the check runs only once.
                Thread.Sleep(500);
                if (!WatchedProcess.HasExited) WatchedProcess.Kill();
                PollTimer.Stop();
            }
        }

        private sealed class FallbackFileCleaner
        {
            public Process WatchedProcess;
            public DispatcherTimer PollTimer;

            public void OnRestartTick(object sender, EventArgs e)
            {
                Thread.Sleep(500);
                if (!WatchedProcess.HasExited) WatchedProcess.Kill();
                PollTimer.Stop();
            }
        }

        private sealed class LookupUpdater
        {
            public DataTable Table;
            public MainApplication Owner;

            public void RefreshLookup(object state)
            {
                try
                {
                    // Waits one second first and gives up if the main window is already closing.
                    Thread.Sleep(1000);
                    if (App.MainWindow.IsClosing) return;

                    UpdateLookup service = new UpdateLookup();
                    string setting = CalbeVan.Properties.Settings.Default[StringTable.ReadString(1270)].ToString().Trim();
                    string registryName = service.GetRegistryNameR07A(MainApplication.LastMessage, setting);
                    // An empty name means the server has no registration, so one is inserted and
                    // the application then shuts down.
                    if (registryName == "")
                    {
                        if (Table != null)
                        {
                            string firstValue = Table.Rows[1][StringTable.ReadString(1255)].ToString();
                            string fifthValue = Table.Rows[5][StringTable.ReadString(1255)].ToString();
                            service.InsertRegistryCode26(MainApplication.LastMessage, firstValue, fifthValue, StringTable.ReadString(1307), setting);
                            Owner.Dispatcher.BeginInvoke(new Action(ResetUpdateState), DispatcherPriority.ApplicationIdle, new object[0]);
                        }
                    }
                    else Owner.LogLocale();
                }
                catch (Exception)
                {
                }
            }

            private void ResetUpdateState()
            {
                MainApplication.IsRunning = false;
                Owner.Shutdown();
            }
        }
    }
}
