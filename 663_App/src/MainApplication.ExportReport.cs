/*
 * Prepares report data and starts a separate process from the startup path, and at startup,
 * depending on ErrorCode, starts a process and polls it on a three-second timer. ExportReport
 * gives one shared ExportContext to one ExportWorker per row, each queued through a WaitCallback
 * with its own ManualResetEvent slot. It then passes dataTable and a built path to the XML helper
 * and hands that same path to the started process. HandleStartupMode follows the same
 * start-and-poll steps for ErrorCode 1, after a Yes answer, and for ErrorCode 2, with a different
 * holder object and tick handler.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using CalbeVan.Properties;

namespace App
{
    public partial class MainApplication : Application
    {
        /// <summary>
        ///       サブプロセスのアップロードを起動する。
        /// </summary>
        bool ExportReport()
        {
            // ret stays false unless the row check passes, and it is set true before the launch,
            // so an exception after that still returns true.
            bool ret = default(bool);
            ExportContext context = new ExportContext();
            context.Owner = this;
            context.Rows = VaultCarrier.Invoke(StartupBase.SysObj.DmfileInfo, StringTable.ReadString(13796));
            // u sizes both the event array and the worker loop, so zero rows queue no workers.
            int u = context.Rows.Count();
            //スレッドの初期化
            context.ResetEvents = new ManualResetEvent[u];
            // dataTable is a field, not a local, so the workers and later steps can see what is
            // assigned here.
            dataTable = SingletonHolder043.Invoke(StartupBase.SysObj.DmfileInfo);
            // Runs before the loop, so this call, which takes the byte[] type handle, is made
            // before any worker is queued.
            ServiceProxy008.Invoke(SingletonHolder024.Invoke(dataTable), InstanceHolder109.InvokeStatic(StringTable.ReadString(13821), CartBasket.InvokeStatic(typeof(Byte[]).TypeHandle)));
            for (int i = 0; i < u; i++)
            {
                // Every worker shares one context, and RowIndex selects its own slot in
                // ResetEvents.
                ExportWorker worker = new ExportWorker();
                worker.Context = context;
                worker.RowIndex = i;
                // The event is stored before queuing, so the slot is already filled when
                // SaveRowImage can run.
                context.ResetEvents[i] = BufferPool.InvokeStatic(false);
                bool queued = InstanceHolder077.InvokeStatic(new WaitCallback(worker.SaveRowImage));
                // Called on this row's event in each iteration, before the next worker is queued.
                bool signaled = SingletonHolder072.Invoke(context.ResetEvents[worker.RowIndex]);
            }

            // Nothing is written or started when this count is zero, and false is returned.
            if (ServiceProxy130.Invoke(ServiceProxy114.Invoke(dataTable)) > 0)
            {
                try
                {
                    ret = true;
                    InstanceHolder0792.Invoke(StartupBase.SysObj, StringTable.ReadString(5914), StringTable.ReadString(13846));

                    // w is used both as the write target and as the argument handed to the started
                    // process.
                    String w = SingletonHolder073.InvokeStatic(StringTable.ReadString(13887), SingletonHolder30.InvokeStatic(), InstanceHolder0902.Invoke(InstanceHolder125.InvokeStatic()));
                    InstanceHolder057.Invoke(dataTable, w, XmlWriteMode.WriteSchema);
                    //XMLに書き出した実行ファイルをプロセスでバックグラウンド起動
                    Process oPro = ServiceProxy012.InvokeStatic(SingletonHolder073.InvokeStatic(StringTable.ReadString(7583), StartupBase.SysObj.M_StartUp_Path, StringTable.ReadString(13846)), InstanceHolder1152.InvokeStatic(StringTable.ReadString(8233), w));
                }
                catch (Exception ee)
                {
                    // Exceptions are only shown in a message box and are not rethrown.
                    MessageBoxResult r = SingletonHolder58.InvokeStatic(ConduitSignal.Invoke(ee));
                }
            }
            return ret;
        }

        void HandleStartupMode()
        {
            // Because && short-circuits, the question is asked only when ErrorCode is 1.
            if (ErrorCode == 1 &&
                ServiceProxy076.InvokeStatic(10, StringTable.ReadString(13916), MessageBoxButton.YesNo, MessageBoxImage.Question,
                                  MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // The holder keeps the process and the timer so that OnWatchdogTick can reach
                // them.
                ProcessWatchdog oS = new ProcessWatchdog();
                oS.WatchedProcess = EmberSignal.InvokeStatic();
                UpdateChannel.Invoke(InstanceHolder001.Invoke(oS.WatchedProcess), SingletonHolder07.InvokeStatic(DataFolder, StringTable.ReadString(13981)));
                SingletonHolder111.Invoke(InstanceHolder001.Invoke(oS.WatchedProcess), SingletonHolder59.InvokeStatic(StringTable.ReadString(14010), StartupBase.SysObj.M_StartUp_Path, StringTable.ReadString(14033)));
                TetherSignal.Invoke(oS.WatchedProcess);
                oS.PollTimer = ConduitTether.InvokeStatic();
                // TimeSpan(0,0,0,3) is 0 days, 0 hours, 0 minutes and 3 seconds, so the interval
                // is three seconds.
                SingletonHolder06.Invoke(oS.PollTimer, new TimeSpan(0, 0, 0, 3));
                InstanceHolder082.Invoke(oS.PollTimer, oS.OnWatchdogTick);
                // The tick handler is attached before this call on the timer.
                InstanceHolder076.Invoke(oS.PollTimer);
            }
            else if (ErrorCode == 2)
            {
                try
                {
                    // Same steps as the ErrorCode 1 branch, without the question, using
                    // OnRestartTick, and inside a try block.
                    FallbackFileCleaner oS = new FallbackFileCleaner();
                    oS.WatchedProcess = EmberSignal.InvokeStatic();
                    UpdateChannel.Invoke(InstanceHolder001.Invoke(oS.WatchedProcess), SingletonHolder07.InvokeStatic(DataFolder, StringTable.ReadString(13981)));
                    SingletonHolder111.Invoke(InstanceHolder001.Invoke(oS.WatchedProcess), SingletonHolder59.InvokeStatic(StringTable.ReadString(14010), StartupBase.SysObj.M_StartUp_Path, StringTable.ReadString(14033)));
                    bool started = TetherSignal.Invoke(oS.WatchedProcess);
                    oS.PollTimer = ConduitTether.InvokeStatic();
                    SingletonHolder06.Invoke(oS.PollTimer, new TimeSpan(0, 0, 0, 3));
                    InstanceHolder082.Invoke(oS.PollTimer, oS.OnRestartTick);
                    InstanceHolder076.Invoke(oS.PollTimer);
                }
                catch (Exception ee)
                {
                    MessageBoxResult r = SingletonHolder58.InvokeStatic(ConduitSignal.Invoke(ee));
                }
            }
        }
    }
}
