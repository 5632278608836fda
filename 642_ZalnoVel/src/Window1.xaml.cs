/*
 * Runs as an invisible message receiver for a main program. Characters come in one at a time
 * through WndProc and build up a framed text; a complete frame names an assembly, type and method,
 * and CallModule loads and invokes it with parameters and the shared remote object. Replies go
 * back through SendMessageToFastLoader, which sends each character of a framed string as its own
 * window message. GetConnectInfo reads the program directory and memory settings, and the native
 * heap functions serve the memory-trimming tick handler.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using SmErrorLib;
using System.Runtime.InteropServices;

namespace ZalnoVel
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Message IDs shared with the main program: characters in either direction, load
        /// confirmation, waiting notice and exit notice.
        /// </summary>
        int RF_PROCESSMESSAGE = 41251;
        
        int RF_PROMESSAGELoad = 41252;

        int RF_PROCESSWAITING = 41253;

        int RF_PROCESSEXIT = 41254;

        /// <summary>
        /// StartString and EndString frame every message in both directions; the parser reads their
        /// first and second characters by index, so each needs at least two.
        /// </summary>
        string StartString;
        string EndString;
        /// <summary>
        /// PreStart, Started and PreEnd are WndProc's parser state and carry over between messages
        /// until a frame ends.
        /// </summary>
        bool PreStart;
        bool PreEnd;
        bool Started;
        string oldChar;
        string ReceivedMess;
        SysLib.SysObject SysObj; 
        /// <summary>
        /// Program directory, ending in a backslash.
        /// </summary>
        string AppPath;
        long MaximumMemory;
        int ProcessGCTime;

        [DllImport("shell32.dll", SetLastError = true)]
        static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
        [DllImport("kernel32.dll")]
        internal static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GetProcessHeap();
        [DllImport("kernel32.dll")]
        internal static extern Boolean HeapLock(IntPtr heap);
        [DllImport("kernel32.dll")]
        internal static extern uint HeapCompact(IntPtr heap, uint flags);
        [DllImport("kernel32.dll")]
        internal static extern Boolean HeapUnlock(IntPtr heap);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] Int32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The remote object is set up before GetConnectInfo, and AppPath must be read before the
        /// process ID uses it.
        /// </summary>
        public Window1(Boolean replymessage)
        {
            this.StartString = "<<";
            this.EndString = "/>";
            this.oldChar = string.Empty;            
            this.ReceivedMess = "";
            this.ProcessGCTime = 5000;

            try
            {
                InitializeComponent();
                SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
                JalroTra.StartupBase.SysObj = SysObj;
                GetConnectInfo();
                if (IsWin7OrHigher())
                {
                    // Builds the ID from "FA11." plus the program directory, so copies in
                    // different folders get different IDs.
                    SetCurrentProcessExplicitAppUserModelID(string.Format("{0}.{1}", "FA11", AppPath));
                }
                if (replymessage)
                {
                    this.Loaded += (s, e) =>
                    {
                        
                        SendMessageToFastLoader("Susccess", RF_PROMESSAGELoad);
                    };
                }

                //GC monitor
                System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ProcessGCTime);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Check OS version
        private Boolean IsWin7OrHigher()
        {
            var wkVer = Environment.OSVersion;
            // Windows 7 is version 6.1: 6.0 gives false, 6.1 or 10.0 gives true.
            return !(wkVer.Version.Major < 6 || (wkVer.Version.Major == 6 && wkVer.Version.Minor < 1));
        }


        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Collect and wait for finalizers first so freed managed memory is gone before the
            // working set and heap are trimmed.
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to trim the working set as far as it can.
            SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            IntPtr heap = GetProcessHeap();
            // If the heap cannot be locked the handler returns without compacting it; once locked,
            // the finally always unlocks it.
            if (!HeapLock(heap))
            {
                return;
            }

            try
            {
                HeapCompact(heap, 0);
            }
            finally
            {
                HeapUnlock(heap);
            }

        }


        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added here, once the window has a Win32 handle.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        //Get message from other programs
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Each RF_PROCESSMESSAGE carries one character code in lParam. Trace of "<<a/b/>": two
            // '<' set PreStart then Started; 'a' is appended; '/' sets PreEnd; 'b' makes the held
            // '/' get appended, then itself, giving "a/b"; the last '/' sets PreEnd; '>' ends the
            // frame.
            if (msg == RF_PROCESSMESSAGE)
                {
                    string StrChar = (char.ConvertFromUtf32(lParam.ToInt32())).ToString();
                    if(StrChar.Equals(StartString[0].ToString()) && !PreStart)
                    {
                        PreStart = true;
                    };

                    if(StrChar.Equals(StartString[1].ToString()) && PreStart && !Started)
                    {
                        Started = true;
                    };

                    if(StrChar.Equals(EndString[0].ToString()) && Started)
                    {
                        // A second '/' in a row releases the one already held, so "//" in the
                        // payload stays intact.
                        if(PreEnd)
                        {
                            ReceivedMess += StrChar;
                        }
                        PreEnd = true;
                    };
                    
                    if(StrChar.Equals(EndString[1].ToString()) && PreEnd && Started)
                    {
                        // A frame is acted on only with exactly four '|' fields:
                        // executable;type;method, parameters, an unused third field, and a handle
                        // to notify. Any other count is dropped silently, but the state is still
                        // reset.
                        string[] mess = ReceivedMess.Split('|');
                        if(mess.Length == 4)
                        {
                            string[] tmp = mess[0].Split(';');
                            string p = System.IO.Path.GetDirectoryName(tmp[0]);
                            // AppPath minus its trailing backslash must match the directory of the
                            // requested executable; otherwise both paths and an error are shown
                            // and nothing runs.
                            if(!p.Equals(AppPath.Substring(0, AppPath.Length - 1)))
                            {
                                MessageBox.Show(string.Format("{0}-{1}", p, AppPath.Substring(0, AppPath.Length - 1)));
                                MessageBox.Show("Thư mục chương trình không trùng thư mục FastLoader!");
                            }
                            else
                            {
                                CallModule(mess[0], mess[1], mess[3]);
                            }
                        }   
                        // Resets the parser so the next "<<" starts a new frame.
                        ReceivedMess = string.Empty;   
                        Started = false;
                        PreStart = false;
                        PreEnd = false;
                    };

                    // A held '/' followed by anything but '/' or '>' was plain text, so it is put
                    // back before the current character.
                    if(!StrChar.Equals(EndString[0].ToString()) && PreEnd && Started)
                    {
                        ReceivedMess += EndString[0].ToString();
                        PreEnd = false;
                    };

                    // '<' is never appended and '/' is handled above; every other character,
                    // including a lone '>', is added once the frame has started.
                    if(!StrChar.Equals(StartString[0].ToString()))
                    {
                        if(!StrChar.Equals(EndString[0].ToString()) && Started)
                        {
                            ReceivedMess += StrChar;
                        }
                    };
                }                
            return IntPtr.Zero;
        }

        //Call module dll to processing
        public void CallModule(String StrExecute, String parameter, String handleWaiting)
        {
            // Queued with BeginInvoke so WndProc returns at once; the module then runs on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                string titleWindow = this.Title;
                try
                {
                    // The "_Working" suffix marks the busy state in the title; titleWindow keeps
                    // the plain title for the replies.
                    this.Title = this.Title + "_Working";
                    SysLib.RemotingClient.InitClientRemoteObject(ref SysObj,StrExecute);
                    if (SysObj != null)
                    {
                        string[] A = StrExecute.Split(';');                        
                        // Syncs the module's message file, named after its executable: "sales.exe"
                        // becomes "SALES.EXE", then "SALES.XML".
                        SysObj.SynchroFile(@".\Lang\Message", Path.GetFileName(A[0]).ToUpper().Replace("EXE", "XML"));  

                        Assembly _assembly; 
                        Type _type; 
                        MethodInfo _funcInfo;
                        object objDll;
                        object[] args;
                        try
                        {
                            _assembly = Assembly.LoadFrom(A[0]);
                            _type = _assembly.GetType(A[1]);
                            _funcInfo = _type.GetMethod(A[2]);
                            objDll = Activator.CreateInstance(_type);
                            // The target method gets two arguments: the parameter field split on
                            // ';' and the remote object.
                            args = new object[] { parameter.Split(';'), (System.MarshalByRefObject)SysObj };

                            SysObj.RegisterClientID(System.Diagnostics.Process.GetCurrentProcess().Id);
                            bool MessageSent = false;
                            System.Windows.Threading.DispatcherTimer tmNewZalnoVel = new System.Windows.Threading.DispatcherTimer();
                            // Invoke below blocks the UI thread, so this 3-second tick can only
                            // fire if the module runs its own message loop, such as a dialog. It
                            // then sends the title and the waiting notice early and sets
                            // MessageSent.
                            tmNewZalnoVel.Interval = new TimeSpan(0, 0, 3);
                            tmNewZalnoVel.Tick += (object s, EventArgs e) =>
                            {
                                SendMessageToFastLoader(titleWindow, RF_PROCESSMESSAGE);
                                IntPtr Handled = new IntPtr(Convert.ToInt32(handleWaiting));
                                if (Handled != IntPtr.Zero)
                                {
                                    SendMessage(Handled, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(49));
                                }

                                tmNewZalnoVel.Stop();
                                MessageSent = true;
                            };
 
                            tmNewZalnoVel.Start();
                            _funcInfo.Invoke(objDll, args);
                            // If the tick never fired, the title goes back now instead, so it is
                            // sent once either way.
                            if (!MessageSent)
                            {
                                tmNewZalnoVel.Stop();
                                SendMessageToFastLoader(titleWindow, RF_PROCESSMESSAGE);
                            }
                             
                            this.Activate();
                            this.Focus();

                            SysObj.UnRegisterClientID(System.Diagnostics.Process.GetCurrentProcess().Id);

                        }
                        catch (Exception Ex)
                        {
                            MessageBox.Show(Ex.Message);
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Runs even after a failure. The waiting handle gets RF_PROCESSWAITING with
                    // lParam 49 (possibly a second time after the tick), and the main program gets
                    // this process ID as the exit notice.
                    IntPtr Handled = new IntPtr(Convert.ToInt32(handleWaiting));
                    if (Handled != IntPtr.Zero)
                    {
                        SendMessage(Handled, RF_PROCESSWAITING, IntPtr.Zero, new IntPtr(49));
                    }
                    SendMessageToFastLoader(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), RF_PROCESSEXIT);/*Send process complete message*/
                }
            }));
        }

        //Send message to Main Program                
        private void SendMessageToFastLoader(string Message, int Id)
        {
            // "OK" goes out as "<<OK/>", one SendMessage per character, using the same framing
            // WndProc parses.
            string StrMsg = StartString + Message +  EndString;
            // With no usable handle (zero or negative) nothing is sent.
            if (((IntPtr)App.handleMain).ToInt32() > 0)
            {
                for (int i = 0; i < StrMsg.Length; i++)
                {
                    SendMessage(App.handleMain, Id, IntPtr.Zero, new IntPtr(StrMsg[i]));
                }
            }
        }

        //Load MaximumMemory and ProcessGCTime to monitor process         
        private void GetConnectInfo()
        {
            AppPath = Assembly.GetExecutingAssembly().Location;
            // Cuts after the last backslash: "C:\App\ZalnoVel.exe" becomes "C:\App\".
            AppPath = AppPath.Substring(0, AppPath.LastIndexOf(@"\") + 1);
            try
            {
                XDocument doc = XDocument.Load(AppPath + "fastdb.xml");
                XElement Root = doc.Element("configuration");
                IEnumerable<XElement> SettingElements = Root.Elements("Setting");
                foreach (XElement SettingElement in SettingElements)
                {
                    switch (SettingElement.Attribute("name").Value)
                    {
                        case "MaximumMemory":
                            // TryParse writes 0 when the text does not parse, so a bad value
                            // replaces the default of 5000 rather than keeping it.
                            long.TryParse(SettingElement.Attribute("value").Value.ToString(), out MaximumMemory);
                            break;
                        case "ProcessGCTime":
                            int.TryParse(SettingElement.Attribute("value").Value.ToString(), out ProcessGCTime);
                            break;
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }
   }
}
