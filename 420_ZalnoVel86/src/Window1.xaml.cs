/*
 * Keeps a hidden window that exchanges text with a peer window one character per Windows message,
 * framed as "<<text/>". WndProc rebuilds each incoming text in fields that persist between
 * messages, checks that the requested module sits in this program's folder, and passes it to
 * CallModule. CallModule loads that assembly from its bytes, or starts the file as a process if
 * that fails, and calls its StartUp.FastLoader with the shared remote object. Results go back
 * through SendMessageToFastLoader using the same framing. A timer handler trims memory by forcing
 * garbage collection and compacting the process heap.
 */
using SysLib;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Diagnostics.Eventing.Reader;
using JalroTra;
using static JalroTra.Sys;
using System.Runtime.Remoting;

namespace ZalnoVel86
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Frame delimiters used in both directions: outgoing text is wrapped as
        /// "&lt;&lt;text/&gt;", and WndProc looks for the same pairs to find the start and end of
        /// incoming text.
        /// </summary>
        string StartString ="<<";
        string EndString = "/>" ;
        /// <summary>
        /// Custom message numbers shared with the peer: 41251 carries one framed character each
        /// way, 41252 the load acknowledgement, 41254 the closing process-id report.
        /// </summary>
        const int RF_PROCESSMESSAGE = 41251;
        const int RF_PROMESSAGELoad = 41252;
        const int RF_PROCESSEXIT = 41254;
        /// <summary>
        /// Parser state kept between WndProc calls: ReceivedMess accumulates the payload, PreStart
        /// and Started track the opening delimiter, and PreEnd marks a held '/' that may begin the
        /// closing one.
        /// </summary>
        string ReceivedMess = "";
        bool PreStart = false;
        bool PreEnd = false;
        bool Started = false;
        int ProcessGCTime=5000;
        [DllImport("shell32.dll", SetLastError = true)]
        static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        
        [DllImport("kernel32.dll", SetLastError = false)]
        internal static extern bool SetProcessWorkingSetSize(IntPtr process,
          int minimumWorkingSetSize, int maximumWorkingSetSize);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr GetProcessHeap();
        [DllImport("kernel32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool HeapLock(IntPtr hHeap);
        [DllImport("kernel32")]
        internal static extern uint HeapCompact(IntPtr hHeap, uint dwFlags);
        [DllImport("kernel32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool HeapUnlock(IntPtr hHeap);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg
, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// replymessage is true only for the three-argument start; the window then acknowledges
        /// once it has loaded.
        /// </summary>
        public Window1(bool replymessage)
        {
            try
            {
                InitializeComponent();
                InitLib();
                // The ID is an MD5 hash of a fixed prefix joined with the application path, so
                // copies in different folders get different IDs and are not grouped together on
                // the taskbar.
                var appID = String.Format("{0}.{1}", "FA11_R08" , Env.AppPath);
                appID = JalroTra.Sys.Data.GetMd5Hash(appID);
                SetCurrentProcessExplicitAppUserModelID(appID);
                if (replymessage)
                {
                    Loaded += (s, e) =>
                    {
                        SendMessageToFastLoader("Susccess", RF_PROMESSAGELoad);
                    };
                }
                System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // TimeSpan(days, hours, minutes, seconds, milliseconds) with ProcessGCTime = 5000
                // gives a 5-second interval.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ProcessGCTime);
 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Connects the shared remote object once per process. Exceptions are swallowed so the
        /// window still opens, and CallModule repeats the connection attempt whenever SysObj is
        /// still null.
        /// </summary>
        private void InitLib()
        {
            try
            {
                if(StartupBase.SysObj==null)
                 RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj , Env.AppPath);
                if (StartupBase.SysObj == null) return;
                {
                    SmReport.FormFilter obj = new SmReport.FormFilter();
                    var fromDate = obj.M_NGAY_CT1;
                    obj = null;
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Freeing managed memory and running finalizers first leaves more pages for the
            // working-set trim and heap compaction that follow.
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to remove as many pages as possible from the
            // working set.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);

            IntPtr currentHeap = GetProcessHeap();
            // If the heap cannot be locked, the tick ends without compacting; otherwise the
            // finally block releases the lock even if HeapCompact throws.
            bool heapLock = HeapLock(currentHeap);
            if (!heapLock)
                return;

            try
            {
                HeapCompact(currentHeap, 0);
            }
            finally
            {
                HeapUnlock(currentHeap);
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Attach a WndProc handler
            HwndSource _source = PresentationSource.FromVisual(this) as HwndSource;
            // The window handle exists only once the source is initialized, so the hook is
            // attached here and not in the constructor.
            _source.AddHook(WndProc);
        }

        /// <summary>
        /// Returns zero without setting handled, so every message, the custom ones included, still
        /// goes on to normal WPF processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case RF_PROCESSMESSAGE:
                   
                    // lParam holds one character code; ConvertFromUtf32 throws for values that are
                    // not valid code points.
                    var ReceivedChar = Char.ConvertFromUtf32(lParam.ToInt32());
                    var WasStarted = Started;
                    // Both start characters are '<', so the first '<' sets PreStart and then
                    // Started in the same call. WasStarted was captured before that, so this
                    // opening character is not appended, but every later character other than '/'
                    // is.
                    if (ReceivedChar.Equals(StartString[0].ToString()) && !PreStart)
                    {
                        PreStart = true;
                    }

                    if (ReceivedChar.Equals(StartString[1].ToString()) && PreStart && !Started)
                    {
                        Started = true;

                    }
                    // A '/' is held in PreEnd instead of being appended; a second '/' appends the
                    // first and holds the new one.
                    if (ReceivedChar.Equals(EndString[0].ToString()) && Started)
                    {
                        if (PreEnd) ReceivedMess += ReceivedChar;
                        PreEnd = true;
                    }
                    // '>' right after a held '/' ends the text. The payload must split into
                    // exactly four '|' fields: field 0 is a ';' list whose first item is the
                    // assembly path, and field 1 the ';' list of parameters. Any other count drops
                    // the text, and the state is reset either way.
                    if (ReceivedChar.Equals(EndString[1].ToString()) && PreEnd && Started)
                    {
                        var parameterArr = ReceivedMess.Split('|');
                        if (parameterArr.Length == 4)
                        {
                            var pathNeedToCheck = System.IO.Path.GetDirectoryName(parameterArr[0].Split(';')[0]);
                            if (!pathNeedToCheck.Equals(System.IO.Path.GetDirectoryName(Env.AppPath)))
                            {
                                MessageBox.Show(String.Format("{0}-{1}", pathNeedToCheck, Env.AppPath));
                                MessageBox.Show("Thư mục chương trình không trùng thư mục FastLoader!");
                            }
                            else
                            {
                                CallModule(parameterArr[0], parameterArr[1]);
                            }
                        }
                        ReceivedMess = String.Empty;
                        Started = false;
                        PreStart = false;
                        PreEnd = false;
                    }
                    // Inside a frame that was already started, a non-'/' character first flushes
                    // any held '/', so "a/b" is kept as "a/b".
                    if (!ReceivedChar.Equals(EndString[0].ToString()) && Started && WasStarted)
                    {
                        if (PreEnd)
                        {
                            ReceivedMess += EndString[0].ToString();
                            PreEnd = false;
                        }
                        ReceivedMess += ReceivedChar;
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Queued with BeginInvoke, so WndProc returns to the sender before the module runs.
        /// </summary>
        public void CallModule(String StrExecute, String parameter)
        {
            
            var p = System.Diagnostics.Process.GetCurrentProcess();
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                string Title = this.Title;
                try
                {
                    this.Title+="_Working";
                    if (StartupBase.SysObj == null) RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj, Env.AppPath);
                    if (StartupBase.SysObj != null)
                    {                                                
                        var arr = StrExecute.Split(';');
                        try
                        {
                            // arr[0] is the assembly path; the file is read into memory and loaded
                            // from its bytes.
                            var assembly = System.Reflection.Assembly.Load(System.IO.File.ReadAllBytes(arr[0]));
                            Type[] typelist = assembly.GetTypes();

                            // The assembly needs a type named StartUp with a public FastLoader
                            // method, called on a new instance with the split parameters and the
                            // shared remote object.
                            Type StartUp = typelist.FirstOrDefault(x => x.Name == "StartUp");
                            var method = StartUp.GetMethod("FastLoader");
                            var obj = Activator.CreateInstance(StartUp);
                            object[] methodParameter = { parameter.Split(';'), StartupBase.SysObj };

                            StartupBase.SysObj.RegisterClientID(p.Id);
                            bool MessageSent = false;
                            // This background-priority callback runs once the dispatcher is
                            // otherwise idle, which can happen while FastLoader is still running
                            // if it pumps messages, as a modal dialog does. It sends this
                            // executable's file name without extension to the peer.
                            this.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                if (!MessageSent)
                                    this.SendMessageToFastLoader(System.IO.Path.GetFileNameWithoutExtension(p.MainModule.FileName), RF_PROCESSMESSAGE);
                                MessageSent = true;
                            }),System.Windows.Threading.DispatcherPriority.Background);
                            method.Invoke(obj, methodParameter);
                            
                            {
                                // Covers the case where FastLoader returned before that callback
                                // could run.
                                if (!MessageSent)
                                    this.SendMessageToFastLoader(System.IO.Path.GetFileNameWithoutExtension(p.MainModule.FileName), RF_PROCESSMESSAGE);
                            }
                            StartupBase.SysObj.UnRegisterClientID(p.Id);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                System.Diagnostics.Process oP = new System.Diagnostics.Process();
                                oP.StartInfo.FileName = arr[0];
                                // After any load or invoke failure the same path is started as a
                                // process. Each parameter is quoted with inner quotes escaped, so
                                // the list a;b c becomes "a" "b c". The original error is shown
                                // afterwards.
                                oP.StartInfo.Arguments = String.Join(" ", parameter.Split(';').Select(x => String.Format(@"""{0}""", x.Replace("\"", "\\\""))).ToArray());
                                oP.Start();
                            }
                            catch (Exception ex2)
                            {
                            }
                            MessageBox.Show(ex.Message);
                        }                        


                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Sent whatever happened, including when SysObj could not be created, so the
                    // peer always receives this process id at the end.
                    SendMessageToFastLoader(p.Id.ToString(), RF_PROCESSEXIT);

                }
            }));
                        

        }
        /// <summary>
        /// Does nothing when handleMain is zero or negative. Otherwise each character of
        /// "&lt;&lt;Message/&gt;" goes in its own synchronous SendMessage, so "12" takes six
        /// messages.
        /// </summary>
        private void SendMessageToFastLoader(String Message, int Id)
        {
            var fullString = StartString + Message + EndString;
            if (((IntPtr)App.handleMain).ToInt32() > 0)
            {
                for (var i = 0; i < fullString.Length; i++)
                {
                    SendMessage(App.handleMain, Id, IntPtr.Zero, (IntPtr)fullString[i]);
                }
            }
            
        }

        private void OnReplyLoaded(object s, RoutedEventArgs e)
        {
            // Sends the same acknowledgement as the Loaded handler attached in the constructor.
            SendMessageToFastLoader("Susccess", RF_PROMESSAGELoad);
        }
    }
}
