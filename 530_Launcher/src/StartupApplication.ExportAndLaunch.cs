/*
 * Prepares session data and starts a separate program from it, then optionally launches a
 * follow-up process watched by a timer. ExportAndLaunch hands each row selected from DmfileInfo to
 * an ExportWorker through a shared ExportState. It then writes the resulting SessionTable to a
 * temporary XML file and passes that path to the launched executable. KillProcessesByName ends the
 * listed processes before the launch. ScheduleFileCleanup branches on FastLoaderFlag and hands a
 * started process and a three-second DispatcherTimer to a helper object whose tick handler does
 * the follow-up work.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;

namespace Launcher
{
    public partial class StartupApplication : System.Windows.Application
    {
        #region Basic : bool ExportAndLaunch()
        /// <summary>
        /// Returns true once the launch step is reached, even if writing the XML or starting the
        /// process then throws, since Result is set before those calls. Returns false when
        /// SessionTable ends up empty.
        /// </summary>
        private bool ExportAndLaunch()
        {
            bool Result = false;

            int i, m_unzip_Max;
            string[] args;
            string filePath;

            ExportState state = new ExportState();
            state.app = this;

            #region Unzip 설정

            // state.rows is shared with every worker, and each worker gets only its index into it.
            state.rows = JalroTra.StartupBase.SysObj.DmfileInfo.Select(StringResources.GetString(3550));
            m_unzip_Max = state.rows.Count();

            // There is one event per selected row, so with 5 rows, indexes 0 to 4 each get their
            // own ManualResetEvent.
            state.doneEvents = new ManualResetEvent[m_unzip_Max];

            // Clone copies only the columns, so SessionTable starts empty and holds only rows
            // added after this point.
            SessionTable = JalroTra.StartupBase.SysObj.DmfileInfo.Clone();
            SessionTable.Columns.Add(StringResources.GetString(3575), typeof(byte[]));

            JalroTra.StartupBase.SysObj.SetSysvar(StringResources.GetString(2142), StringResources.GetString(3600));

            #region Unzip 쓰레드

            for (i = 0; i < m_unzip_Max; i++)
            {
                ExportWorker _foo = new ExportWorker();
                _foo.state = state;
                _foo.index = i;

                state.doneEvents[i] = new ManualResetEvent(false);
                // Each work item is waited on before the next is queued, so rows are handled one
                // at a time in index order despite using the thread pool.
                bool result = ThreadPool.QueueUserWorkItem(new WaitCallback(_foo.ProcessRow));

                // true는 쓰레드 수행 완료 false는 쓰레드 수행 중 또는 미수행
                bool waitOn = state.doneEvents[_foo.index].WaitOne();
            }

            #endregion
            #endregion

            // Nothing is launched, and the processes are left running, when no rows were added.
            if (SessionTable.Rows.Count > 0)
            {
                try
                {
                    args = new string[]
                    {
                        StringResources.GetString(1487),
                        StringResources.GetString(3631),
                        StringResources.GetString(3660),
                        StringResources.GetString(3685),
                        StringResources.GetString(3702),
                        StringResources.GetString(3725)
                    };

                    // Matching running instances are stopped first, before the new process is
                    // started.
                    KillProcessesByName(args);

                    Result = true;

                    JalroTra.StartupBase.SysObj.SetSysvar(StringResources.GetString(2142), StringResources.GetString(3756));

                    // DateTime.Now.Ticks makes each call produce a distinct file name in the
                    // user's temp folder.
                    filePath = string.Format(StringResources.GetString(3797), Path.GetTempPath(), DateTime.Now.Ticks);
                    // WriteSchema stores the column definitions, including the added byte[]
                    // column, so the reader can rebuild the table from the file alone.
                    SessionTable.WriteXml(filePath, XmlWriteMode.WriteSchema);

                    Process process = Process.Start(string.Format(StringResources.GetString(3826), ApplicationFolder, StringResources.GetString(3756)), string.Format(StringResources.GetString(3839), filePath));
                }
                catch (Exception ex)
                {
                    // Any failure here is shown to the user rather than rethrown, and Result keeps
                    // whatever value it already had.
                    MessageBoxResult rsl = System.Windows.MessageBox.Show(ex.ToString());
                }
            }

            return Result;
        }
        #endregion

        #region EtcFunc

        #region KillProcessesByName : 실행중인 프로세스 종료
        private void KillProcessesByName(string[] processNames)
        {
            Process[] Array;

            // Matching compares ProcessName exactly, which is the executable name without the .exe
            // extension.
            Array = (from Process xxx in Process.GetProcesses()
                               where processNames.Contains(xxx.ProcessName)
                               select xxx).ToArray<Process>();

            foreach (Process P_HD in Array)
            {
                try
                {
                    // A process that has already exited or cannot be stopped makes Kill throw, and
                    // that error is ignored so the remaining processes are still tried.
                    P_HD.Kill();
                }
                catch (Exception x)
                {
                }
            }
        }
        #endregion

        #region ScheduleFileCleanup : 프로그램 실행 후 타이머 시작
        private void ScheduleFileCleanup()
        {
            PendingFileCleanup cleanup;
            PendingFileCleanupRetry retry;

            // Flag 1 asks first and proceeds only on Yes. Flag 2 proceeds without asking. Any
            // other value does nothing.
            if (FastLoaderFlag == 1)
            {
                if (System.Windows.MessageBox.Show(StringResources.GetString(10), StringResources.GetString(3850), MessageBoxButton.YesNo, MessageBoxImage.Question,
                            MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    cleanup = new PendingFileCleanup();
                    cleanup.process = new Process();
                    cleanup.process.StartInfo.FileName = ApplicationFolder + StringResources.GetString(3915);
                    cleanup.process.StartInfo.Arguments = StringResources.GetString(3944) + JalroTra.StartupBase.SysObj.M_StartUp_Path + StringResources.GetString(3967);
                    bool started = cleanup.process.Start();

                    cleanup.timer = new DispatcherTimer();
                    // The helper's handler runs every 3 seconds on the UI dispatcher until the
                    // helper stops the timer.
                    cleanup.timer.Interval = new TimeSpan(0, 0, 0, 3);
                    cleanup.timer.Tick += new EventHandler(cleanup.OnTimerTick);
                    cleanup.timer.Start();
                }
            }
            else if (FastLoaderFlag == 2)
            {
                // Only this branch catches start errors, so a failure to start the process in the
                // flag 1 branch propagates to the caller.
                try
                {
                    retry = new PendingFileCleanupRetry();
                    retry.monitoredProcess = new Process();
                    retry.monitoredProcess.StartInfo.FileName = ApplicationFolder + StringResources.GetString(3915);
                    retry.monitoredProcess.StartInfo.Arguments = StringResources.GetString(3944) + JalroTra.StartupBase.SysObj.M_StartUp_Path + StringResources.GetString(3967);
                    retry.monitoredProcess.Start();

                    retry.monitorTimer = new DispatcherTimer();
                    retry.monitorTimer.Interval = new TimeSpan(0, 0, 0, 3);
                    retry.monitorTimer.Tick += new EventHandler(retry.OnMonitorTick);
                    retry.monitorTimer.Start();
                }
                catch (Exception e)
                {
                    MessageBoxResult rsl = System.Windows.MessageBox.Show(e.ToString());
                }
            }
        }
        #endregion

        #endregion

    }
}
