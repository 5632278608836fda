/*
 * Runs a two-step remote check for the current command key. A first service call must return an
 * accepted value, and only then are the key's application name and domain read from the command
 * table and passed to a second call. Any exception ends the method with no effect.
 */
using System;
 
using System.Windows;

using JalroTra;

using Sm;
using Microsoft.Win32;
using System.Data;
using SmErrorLib;


using System.Windows.Markup;

using System.Media;
using System.Data.SqlClient;
using CalbeVan.vn.com.fast.active;
using System.Web.Services;

namespace App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector, IStyleConnector
    {
        private sealed partial class StartupThreadState
        {
            #region Active Maintenance

            public void RunUpdateCheck(object state)
            {
                try
                {
                    UpdateLookup lookup = ServiceProxy131.Call();
                    // The first call combines the lookup, the last application message, the
                    // command key and a singleton's value, and its reply decides whether to go on.
                    string CmdLoadCenter = ServiceProxy098.Invoke(lookup, MainApplication.LastMessage, commandKey, ServiceProxy065.Invoke(SingletonHolder071.Call()));
                    if (!InstanceHolder024.Call(CmdLoadCenter, StringTable.ReadString(2984))) return;
                    System.Data.DataRow[] drLoadCenter = VaultCarrier.Invoke(JalroTra.StartupBase.SysObj.CommandInfo, InstanceHolder1152.Call(StringTable.ReadString(7346), commandKey));
                    // With no matching command row there is no name or domain to send, so the
                    // second call is skipped.
                    if (drLoadCenter.Length == 0) return;
                    // Only the first matching row is read, even if several match.
                    string AppName = SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(drLoadCenter[0], StringTable.ReadString(6601))));
                    string Domain = SingletonHolder057.Invoke(InstanceHolder1302.Invoke(SingletonHolder143.Invoke(drLoadCenter[0], StringTable.ReadString(6986))));
                    // Repeats the first call's arguments, adding the row's domain and application
                    // name.
                    CmdLoadCenter = NimbusSignal.Invoke(lookup, MainApplication.LastMessage, commandKey, Domain, AppName, ServiceProxy065.Invoke(SingletonHolder071.Call()));
                }
                catch (Exception)
                {
                    
                }
            }
            #endregion
        }
    }
}
