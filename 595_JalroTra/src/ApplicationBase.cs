/*
 * Serves as the WPF application base holding run-wide state that other classes read through
 * Application.Current: the SysObject, a CommandInfo made in the constructor, and the display
 * language. Startup first runs WPF's own startup and then InitComponent, which fills the
 * SysObject. BrowserBase and FormData copy SysObject when they are constructed, so objects built
 * before startup finishes keep whatever value was there then.
 */
using System;
using System.Windows;
using SysLib;
using System.Diagnostics;

namespace JalroTra
{
    public class ApplicationBase : Application
    {
        protected SysObject _sysObj;
        protected CommandInfo _cmdIfo;
        protected String _lang;
        protected String _defMenuId = "";

        public ApplicationBase()
        {
            this.CommandInfo = new CommandInfo();   
        }

        public string DefaultMenuId
        {
            set { _defMenuId = value; }
            get { return _defMenuId; }
        }
        public SysObject SysObject
        {
            get { return _sysObj; }
            set { _sysObj = value; }
        }

        public String DisplayLanguage
        {
            get
            {
                // The language is read lazily. An empty string set through the setter is also
                // replaced on the next read, and a failing lookup falls back to "V".
                if (String.IsNullOrEmpty(_lang))
                {
                    try
                    {

                        _lang = StartupBase.M_LAN;
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        _lang = "V";
                    }
                }
                return _lang;
            }
            set
            {
                _lang = value;
            }
        }

        public CommandInfo CommandInfo
        {
            get { return _cmdIfo; }
            set { _cmdIfo = value; }
        }

        #region Virtual Methods
        protected virtual void InitComponent()
        {
            // The field is passed by ref so the call can assign it; the method is virtual, so a
            // derived application can extend it.
            SysLib.RemotingClient.InitClientRemoteObject(ref _sysObj);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitComponent();
        }
        #endregion
    }
}
