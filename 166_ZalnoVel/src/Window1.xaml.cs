/*
 * Receives requests from the calling process one character per window message, runs a module DLL
 * named in the request, and reports back in the same way. Characters are framed by "<<" and "/>".
 * WndProc collects the text between these markers, and once a frame closes it passes the first two
 * '|' fields to CallModule. CallModule loads the DLL and calls its FastLoader method, passing the
 * parameters and the shared StartupBase.SysObj. SendMessageToFastLoader writes each reply to
 * App.handleMain with the same framing.
 */
using SmReport;
using JalroTra;
using SmErrorLib;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace ZalnoVel
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        #region Binding message
        /// <summary>
        /// These are the message IDs shared with the caller. The first carries incoming characters
        /// and file-name replies, the second carries the load notice, and the third carries the
        /// exit notice.
        /// </summary>
        const int RF_PROCESSMESSAGE = 0xA123;
        const int RF_PROMESSAGELoad = 0xA124;
        const int RF_PROCESSEXIT = 0xA126;

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);


        /// <summary>
        /// Parser state for WndProc. PreStart and PreEnd record that the first character of the
        /// opening or closing marker has been seen. Started records that a frame is open, and
        /// ReceivedMess holds the text collected so far.
        /// </summary>
        string StartString = "<<";
        string EndString = "/>";
        bool PreStart = false;
        bool PreEnd = false;
        bool Started = false;
        string ReceivedMess = "";
        int ProcessGCTime = 5000;
        [DllImport("kernel32.dll")]
        internal static extern bool SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);

        [DllImport("kernel32", SetLastError = true)]
        internal static extern IntPtr GetProcessHeap();

        [DllImport("kernel32.dll")]
        internal static extern bool HeapLock(IntPtr heap);

        [DllImport("kernel32.dll")]
        internal static extern uint HeapCompact(IntPtr heap, uint flags);

        [DllImport("kernel32.dll")]
        internal static extern bool HeapUnlock(IntPtr heap);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Đây là phục vụ riêng mục đích chạy Process riêng
        /// Nếu chạy dạng lib thì mặc nhiên replymessage=false
        /// </summary>
        /// <param name="replymessage"></param>
        public Window1(bool replymessage)
        {
            try
            {
                InitializeComponent();
                InitLib();
                // The ID is the MD5 hash of a fixed prefix plus the application path. Every
                // instance started from the same path therefore gets the same explicit
                // AppUserModelID, which Windows uses to group taskbar entries.
                string AppUserID = string.Format("{0}.{1}","FA11_R08",JalroTra.Sys.Env.AppPath);
                AppUserID = JalroTra.Sys.Data.GetMd5Hash(AppUserID);
                SetCurrentProcessExplicitAppUserModelID(AppUserID);

                if (replymessage)
                {
                    // Loaded fires after OnSourceInitialized has already hooked WndProc. The
                    // caller is therefore told only once this window can take its messages.
                    this.Loaded += (s, e) => SendMessageToFastLoader("Susccess", RF_PROMESSAGELoad);
                }

                var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ProcessGCTime);
            }
            catch (Exception E) { System.Windows.MessageBox.Show(E.Message); }
        }
        /// <summary>
        /// Connects the shared remoting object if it is not set yet. If the connection succeeds, it
        /// creates a FormFilter and reads M_NGAY_CT1 once. Any exception is swallowed, so the
        /// constructor goes on even if the connection fails.
        /// </summary>
        void InitLib()
        {
            try
            {
                if (StartupBase.SysObj == null)
                    SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj, JalroTra.Sys.Env.AppPath);
                if (StartupBase.SysObj == null)
                    return;
                FormFilter t = new FormFilter();
                 object x = t.M_NGAY_CT1;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// First runs a full garbage collection and waits for pending finalizers. Then it calls
        /// SetProcessWorkingSetSize with -1 for both sizes, which asks Windows to trim the working
        /// set. Last, it compacts the default process heap.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
            SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            var heap = GetProcessHeap();
            // Compaction runs only while the heap lock is held. The finally block releases the
            // lock even if HeapCompact throws.
            if (HeapLock(heap))
            {
                try
                {
                    HeapCompact(heap, 0);
                }
                finally
                {
                    HeapUnlock(heap);
                }
            }
        }
        #endregion
        /// <summary>
        /// The window's HWND exists only from this point, so the hook is attached here rather than
        /// in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }
        /// <summary>
        /// Handles one character per RF_PROCESSMESSAGE, carried as a code point in lParam; all
        /// other messages pass through. A '/' is held back in PreEnd until the next character shows
        /// whether it closes the frame. For example, 'a', '/', 'b' add "a/b" to ReceivedMess, and a
        /// following '/', '&gt;' closes the frame without adding anything.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != RF_PROCESSMESSAGE) return IntPtr.Zero;
            string ch = char.ConvertFromUtf32((Int32)lParam);
            // The state from before this character decides whether it counts as content. The
            // character that opens the frame is not appended, because wasStarted is still false.
            bool wasStarted = Started;
            if (ch.Equals(StartString[0].ToString()) && !PreStart)
                PreStart = true;
            if (ch.Equals(StartString[1].ToString()) && PreStart && !Started)
                Started = true;
            if (ch.Equals(EndString[0].ToString()) && Started)
            {
                // When two '/' arrive in a row, the first one is committed and the second one is
                // held.
                if (PreEnd) ReceivedMess += ch;
                PreEnd = true;
            }
            if (ch.Equals(EndString[1].ToString()) && PreEnd && Started)
            {
                string[] MessArr = ReceivedMess.Split('|');
                // A request is acted on only if it has exactly four '|' fields. The first field is
                // a ';' list whose first entry is the DLL path, and the second field holds the
                // parameters.
                if (MessArr.Length == 4)
                {
                    string dir = Path.GetDirectoryName(MessArr[0].Split(';')[0]);
                    // The DLL must sit in this program's directory. Otherwise both paths are shown
                    // in a message box and nothing runs.
                    if (!dir.Equals(Path.GetDirectoryName(JalroTra.Sys.Env.AppPath)))
                    {
                        System.Windows.MessageBox.Show(string.Format("{0}-{1}", dir, JalroTra.Sys.Env.AppPath));
                        System.Windows.MessageBox.Show("Thư mục chương trình không trùng thư mục FastLoader!");
                    }
                    else
                        CallModule(MessArr[0], MessArr[1]);
                }
                // The parser resets after every closing marker, whether or not the request was
                // valid.
                ReceivedMess = string.Empty;
                Started = false;
                PreStart = false;
                PreEnd = false;
            }
            // A held '/' is committed first, because the current character shows it was not part
            // of a closing marker.
            if (!ch.Equals(EndString[0].ToString()) && Started && wasStarted)
            {
                if (PreEnd)
                {
                    ReceivedMess += EndString[0].ToString();
                    PreEnd = false;
                }
                ReceivedMess += ch;
            }
            return IntPtr.Zero;
        }



        /// <summary>
        /// Queues the work on the dispatcher and returns at once, so WndProc finishes before the
        /// module runs.
        /// </summary>
        public void CallModule(string StrExecute, string parameter)
        {
            string title = this.Title;
            var p = Process.GetCurrentProcess();
            this.Dispatcher.BeginInvoke(new Action(() =>
               {
                   try
                   {
                        this.Title += "_Working";
                        //Nếu bấm button trên mở form liền và tránh trình trạng lock sys
                        //Khi bấm liên tục connect nhiều empty vào 1 client
                        if (StartupBase.SysObj == null)
                            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj, JalroTra.Sys.Env.AppPath);
                        if (StartupBase.SysObj != null)
                        {
                            string[] dllnameArr = StrExecute.Split(';');

                            try
                            {
                                    
                                    // Loading from the bytes in memory means the load itself does
                                    // not hold the DLL file open. The module needs a type named
                                    // StartUp with a parameterless constructor and a public
                                    // FastLoader method. If no such type exists, the null type
                                    // throws and the inner catch shows the message.
                                    var DLL = Assembly.Load(File.ReadAllBytes(dllnameArr[0]));
                                    Type[] getAssemblies = DLL.GetTypes();
                                    Type type = getAssemblies.FirstOrDefault(x => x.Name == "StartUp");
                                    var method = type.GetMethod("FastLoader");
                                    var classInstance = Activator.CreateInstance(type, null);
                                    object[] obj = new object[2];
                                    obj[0] = parameter.Split(';');
                                    obj[1] = StartupBase.SysObj;
                                    
                                    //Đăng ký process
                                    StartupBase.SysObj.RegisterClientID(p.Id);
                                    // The Background-priority callback sends this program's file
                                    // name once the dispatcher is idle. That can happen while
                                    // FastLoader is still running, if FastLoader pumps messages.
                                    // The check after Invoke covers the case where the callback
                                    // has not run yet.
                                    bool MessageSent = false;
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if(!MessageSent)
                                            SendMessageToFastLoader(Path.GetFileNameWithoutExtension(p.MainModule.FileName), RF_PROCESSMESSAGE);
                                        MessageSent = true;
                                    }), DispatcherPriority.Background);
                                    method.Invoke(classInstance, obj);
                                    if (!MessageSent)
                                        SendMessageToFastLoader(Path.GetFileNameWithoutExtension(p.MainModule.FileName), RF_PROCESSMESSAGE);
                                    StartupBase.SysObj.UnRegisterClientID(p.Id);

                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                   }
                   catch (Exception ex)
                   {
                       System.Windows.MessageBox.Show(ex.Message);
                   }
                   finally
                   {
                       // The exit notice carrying the process ID is sent on every path through the
                       // queued work, failures included.
                       SendMessageToFastLoader(p.Id.ToString(), RF_PROCESSEXIT);
                   }
               }), null);
        }
        /// <summary>
        /// Wraps the text in the frame markers and sends each character as its own SendMessage
        /// call, with the character code in lParam and zero in wParam. For example, "Susccess"
        /// becomes the 12 characters "&lt;&lt;Susccess/&gt;", which means 12 calls.
        /// </summary>
        void SendMessageToFastLoader(string Message, int Id)
        {
            string Message1 = StartString + Message + EndString;
            int x = App.handleMain.ToInt32();
            if (x > 0)
            {
                for (int i = 0; i < Message1.Length; i++)
                    SendMessage(App.handleMain, Id, IntPtr.Zero, new IntPtr((int)Message1[i]));
            }
        }
    }
}
