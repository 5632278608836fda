using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Input;
using FastLoader.AppSetting;
using Microsoft.Win32;

namespace FastLoader.ModelView
{
    /// <summary>
    /// The pool of ZalnoVel hosts. Each waiting host is started with the title the shell looks for
    /// (the shell's process name and an index), FastLoader's window handle and the port, so it
    /// reports back by message: it renames itself "..._Working" when it takes a module, and
    /// reports its process id when the module ends.
    /// </summary>
    public class ProcessViewModel
    {
        private const string HostName = "ZalnoVel";
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunValueName = "FastLoader";

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        private class PooledProcess
        {
            public Process Process;
            public int Index;
            public bool Busy;
        }

        private readonly IntPtr handleMain;
        private readonly List<PooledProcess> pool = new List<PooledProcess>();
        private bool running = false;
        private readonly string runCommand = "Run";
        private readonly string stopCommand = "Stop";

        public ProcessViewModel(IntPtr handleMain)
        {
            this.handleMain = handleMain;
            RunProcessCommand = new ProcessCommand(Execute, p => CanRun());
            StopProcessCommand = new ProcessCommand(Execute, p => !CanRun());
        }

        public ICommand RunProcessCommand { get; private set; }
        public ICommand StopProcessCommand { get; private set; }
        /// <summary>The parameter that makes a process command start the pool.</summary>
        public string RunCommand { get { return runCommand; } }
        /// <summary>The parameter that makes a process command stop the pool.</summary>
        public string StopCommand { get { return stopCommand; } }

        /// <summary>The window name the shell sends module launches to, with an index added.</summary>
        public string ProcessName
        {
            get { return ConnectInfo.GetShellSetting("PropertyInventoryCode"); }
        }

        public bool CanRun()
        {
            return !running;
        }

        private void Execute(object parameter)
        {
            if (runCommand.Equals(parameter)) Run();
            else if (stopCommand.Equals(parameter)) Stop();
        }

        /// <summary>Starts the saved number of hosts (ProcessCount, else what the machine allows).</summary>
        private void Run()
        {
            running = true;
            int count = 0;
            if (!int.TryParse(App.GetConnectInfo("ProcessCount"), out count) || count <= 0)
                int.TryParse(App.GetAutoPerformanceProcess(), out count);
            for (int i = 0; i < count; i++)
                StartHost(HostName);
        }

        /// <summary>Ends the hosts still waiting; a host running a module is left to its user.</summary>
        private void Stop()
        {
            running = false;
            foreach (PooledProcess p in pool.Where(x => !x.Busy).ToList())
            {
                KillProcess(p.Process);
                pool.Remove(p);
            }
        }

        /// <summary>
        /// A host (of the program named) took a module: it is marked busy and a new one of the same
        /// program takes its place, so a host is always waiting.
        /// </summary>
        public void Start(string processName)
        {
            if (!running) return;
            pool.RemoveAll(p => p.Process.HasExited);
            foreach (PooledProcess p in pool)
                if (!p.Busy && HasWindow(p.Process.Id, ProcessName + p.Index + "_Working"))
                    p.Busy = true;
            string program = string.IsNullOrEmpty(processName) || !File.Exists(App.AppPath + processName + ".exe") ? HostName : processName;
            StartHost(program);
        }

        public bool CanStopProcess(int pid)
        {
            return pool.Any(p => p.Process.Id == pid);
        }

        /// <summary>The host whose module ended is ended; its place was taken when it started the module.</summary>
        public void StopProcess(int pid)
        {
            PooledProcess pooled = pool.First(p => p.Process.Id == pid);
            KillProcess(pooled.Process);
            pool.Remove(pooled);
        }

        /// <summary>True when FastLoader is started with Windows (its value under the Run key).</summary>
        public bool CanRegistryStartUp()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return key != null && key.GetValue(RunValueName) != null;
            }
        }

        /// <summary>Adds FastLoader to the programs started with Windows, or takes it out.</summary>
        public void ToggleRegistryStartUp()
        {
            bool registered = CanRegistryStartUp();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (registered)
                    key.DeleteValue(RunValueName, false);
                else
                    key.SetValue(RunValueName, "\"" + Assembly.GetExecutingAssembly().Location + "\"");
            }
        }

        private void StartHost(string program)
        {
            // The lowest index no waiting host holds, so the shell finds the hosts at 0, 1, 2 ...
            int index = 0;
            while (pool.Any(p => !p.Busy && p.Index == index && !p.Process.HasExited)) index++;
            ProcessStartInfo info = new ProcessStartInfo(App.AppPath + program + ".exe",
                string.Format("\"{0}{1}\" {2} {3}", ProcessName, index, handleMain.ToInt32(), App.PortNumber));
            info.WorkingDirectory = App.AppPath;
            pool.Add(new PooledProcess { Process = Process.Start(info), Index = index });
        }

        /// <summary>True when the process has a top-level window with this title.</summary>
        private static bool HasWindow(int pid, string title)
        {
            IntPtr hwnd = IntPtr.Zero;
            while ((hwnd = FindWindowEx(IntPtr.Zero, hwnd, null, title)) != IntPtr.Zero)
            {
                uint owner;
                GetWindowThreadProcessId(hwnd, out owner);
                if (owner == pid) return true;
            }
            return false;
        }

        private static void KillProcess(Process process)
        {
            try
            {
                if (!process.HasExited) process.Kill();
            }
            catch (Exception)
            {
                // A host that has ended or cannot be ended is passed over, so the rest are still ended.
            }
        }
    }
}
