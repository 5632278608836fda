/*
 * Small helpers of MainWindow that filter rows of a database list by decrypted, lowercased
 * database name, decide whether a running process is allowed, and show the first chosen row in the
 * window. Which column is read, LAN or VPN, follows StartupBase.M_LAN, where "1" selects the LAN
 * values.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Diagnostics;

using JalroTra;

namespace Launcher
{
    public partial class MainWindow
    {
        private sealed partial class ColumnFilterState
        {
            public bool Matches(DataRow row)
            {
                // Besides returning the result, stores the decrypted name in Target.columnA. The
                // comparison is case-sensitive, so ExpectedValue must already be lowercase to
                // match.
                if (StartupBase.M_LAN == "1")
                {
                    // 사내 접속용 DB
                    this.Target.columnA = Sm.Common.AES.Decrypt(row["LAN_DB_NAME"].ToString()).ToLower();
                }
                else
                {
                    // 원격 접속용 DB
                    this.Target.columnA = Sm.Common.AES.Decrypt(row["VPN_DB_NAME"].ToString()).ToLower();
                }
                return this.Target.columnA == this.ExpectedValue;
            }
        }

        private sealed class NameRowFilter
        {
            public ColumnValueFilter Target;
            public string ExpectedValue;

            public bool Matches(DataRow row)
            {
                // Same comparison as above, but on the DB_NAME column and without storing the
                // decrypted value.
                return Sm.Common.AES.Decrypt(row["DB_NAME"].ToString()).ToLower() == this.ExpectedValue;
            }
        }

        private sealed class ProcessChecker
        {
            public string[] ExcludedNames;

            /// <summary>
            /// A process listed in SysClient is allowed at once. Otherwise its executable path must
            /// contain the application folder, and its file name must contain none of
            /// ExcludedNames. Any exception, such as a failed MainModule read or a null
            /// ExcludedNames, yields false.
            /// </summary>
            public bool IsAllowed(Process process)
            {
                try
                {
                    if (StartupBase.SysObj.SysClient.Any(id => id == process.Id))
                    {
                        return true;
                    }

                    string processName = process.MainModule.FileName;
                    if (!processName.Contains(StartupApplication.ApplicationFolder))
                    {
                        return false;
                    }

                    processName = Path.GetFileName(processName);
                    if (this.ExcludedNames.Any(name => processName.Contains(name)))
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private sealed class BackupRowAction
        {
            public DataRow[] Rows;
            public MainWindow Owner;

            /// <summary>
            /// Uses only Rows[0], so Rows must hold at least one row. With NAME Sales and LAN
            /// Office the button reads "Sales (Office)".
            /// </summary>
            public void Run()
            {
                this.Owner.Context.txtCommand.Focus();
                if (StartupBase.M_LAN == "1")
                {
                    this.Owner.Context.btnOpen.Content = string.Format("{0} ({1})", this.Rows[0]["NAME"], this.Rows[0]["LAN"]);
                }
                else
                {
                    this.Owner.Context.btnOpen.Content = string.Format("{0} ({1})", this.Rows[0]["NAME"], this.Rows[0]["VPN"]);
                }
                this.Owner.Context.txtDisplayBox.Text = this.Owner.GetCommandText(this.Rows[0]);
            }
        }
    }
}
