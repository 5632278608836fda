/*
 * Runs a WPF dialog that takes a registration file picked by the user, decrypts and checks it, and
 * records it in the database. On OK, the file bytes are read and hashed. LoadRegistration decrypts
 * them, ValidateRegistrationTable returns a code, and ShowValidationError turns that code into a
 * message and a stop flag. A pipe-separated lookup reply then decides whether to continue. If it
 * does, the database time, an order id and the hash form an encrypted value written by INSERT
 * commands, and InsertSysSetting replaces the shared RegInfo with the decrypted table.
 */
#pragma warning disable 1591    

namespace Launcher {
    using System;
    using Sm;
    using JalroTra;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.IO;
    using Microsoft.Win32;
    using System.Data;
    using System.Data.SqlClient;


    /// <summary>
    /// wnd_confirm.xaml の相互作用ロジック
    /// </summary>
    public partial class ActivationWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Declared with new, so it hides Window.Parent with a field typed as ActivationWindow.
        /// </summary>
        internal new ActivationWindow Parent;
        internal System.Windows.Controls.GroupBox KeyGroupBox;
        internal JalroTra.GridLayout ConfirmGrid;
        internal System.Windows.Controls.TextBox PathTextBox;
        internal System.Windows.Controls.Button BrowseButton;
        private bool _contentLoaded;
        /// <summary>
        /// Passed as the level argument to both EncryptString calls in the OK handler.
        /// </summary>
        private int cipherLevel = 5;

        internal ActivationWindow() {
            // XAML is loaded first so that the theme font set below applies to the loaded window.
            this.InitializeComponent();
            JalroTra.StandardFormTheme theme = new JalroTra.StandardFormTheme();
            this.FontFamily = new System.Windows.Media.FontFamily(theme.FontName);
            this.FontSize = theme.FontSize;
        }

        /// <summary>
        /// CipherKey and CipherIndex are static state shared by LoadRegistration and
        /// InsertSysSetting, so both decrypt with the same key bytes and index.
        /// </summary>
        internal static string CipherKey = "";
        internal static int CipherIndex = 0;

        private string GetCipherKey() {
            string cipherKey = "<cipher-key>";
            return cipherKey;
        }

        private void FDetail_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // The title indexes the first row of LicenseTable, so that table must hold at least
            // one row or the load handler throws.
            this.Title = (StartupBase.M_LAN == "ja" ? "登録ファイルの確認" : "登録ファイルの確認") + Convert.ToString(StartupApplication.LicenseTable.Rows[0][""]);
            PathTextBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "");
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e) {
            // fname must later equal the first field of the lookup reply, or the window closes
            // with MSG0030.
            string fname = DataCipher.toString(PathTextBox.Text);
            string connmsg = "";
            // The read sits outside the try, so a missing or unreadable path throws out of the
            // handler instead of showing MSG0030.
            byte[] w_loadfile = File.ReadAllBytes(PathTextBox.Text);
            string w_loadstr = DataCipher.ComputeHash(w_loadfile);
            DataTable w_confirmdata;
            int err;
            try {
                // Any exception from decrypting, validating or the lookup ends in MSG0030 and
                // closes the window.
                w_confirmdata = LoadRegistration(w_loadfile);
                err = ValidateRegistrationTable(w_confirmdata);
                // ShowValidationError returns true only after it has shown an error, so codes 0
                // and 2 let the handler continue.
                if (ShowValidationError(err)) return;

                // Row 26 exists only when the table has 27 or more rows. Validation requires just
                // 26, so a 26-row table throws here and falls into the catch.
                string stupfilever = Convert.ToString(w_confirmdata.Rows[26][""]).Trim();
                // This overwrites the IsAlreadyRunning value that ValidateRegistrationTable has
                // just set.
                StartupApplication.IsAlreadyRunning = string.Equals(stupfilever, "");
                connmsg = UpdateHelpers.LookupRequests.LookupUpdate(fname);
            } catch (Exception) {
                InfoMessenger.Show(30, Sm.SMMsg.MSG0030, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close(); return;
            }

            string[] sline;
            string tmp = connmsg;
            // The reply is read as fname|a|b. Split always yields at least one element, so
            // sline[0] is safe even for an empty reply.
            sline = tmp.Split('|');
            if (sline[0] != fname || (sline.Length < 3)) {
                InfoMessenger.Show(30, Sm.SMMsg.MSG0030, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
            } else {
                int idx1, idx2;
                // A failed parse leaves the out value at 0. For example, "f|3|5" gives 5 > 3 and
                // shows MSG0040, while "f|5|5" or "f|x|y" go on.
                bool isConvert1 = int.TryParse(sline[1], out idx1);
                bool isConvert2 = int.TryParse(sline[2], out idx2);
                if (idx2 > idx1) {
                    InfoMessenger.Show(40, Sm.SMMsg.MSG0040, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Close();
                } else {
                    SqlCommand inSqlcmd = DataBaseOperator.GetSqlCommand();
                    if (DataBaseOperator.IsExistsCommand()) {
                        inSqlcmd.CommandText = "" + UFunc.GetHostName() + "";
                    } else {
                        inSqlcmd.CommandText = "SET NOCOUNT ON; select GETDATE()";
                    }
                    DataTable w_sqldt_G000_2 = StartupBase.SysObj.ExcuteReader(inSqlcmd).Tables[0];
                    DateTime dt_loaddate = (DateTime)w_sqldt_G000_2.Rows[0][""];
                    // Seconds since midnight: 13:05:09 gives 13*3600 + 5*60 + 9 = 47109.
                    double dbsttime = dt_loaddate.Hour * 3600 + dt_loaddate.Minute * 60 + dt_loaddate.Second;

                    inSqlcmd.CommandText = "select orderid from M_EXTSRVHANDLERORDER where databasesc=@DBName and basefoldersc=@Folder";
                    // Convert.ToString turns a null or DBNull scalar into an empty string, so a
                    // missing order row leaves this value empty.
                    string sqldt_G000_2 = Convert.ToString(inSqlcmd.ExecuteScalar()) ?? "";

                    string cmd1 = "";
                    string cmd2 = "";
                    string w_cmd1 = "INSERT INTO T_EXTSRVHANDLERORDER ([ORDERID],[DATABASESC],[BASEFOLDERSC],[KIND],[PARM],[STANDTIME]," +
                                    "[ORDERFLG],[STARTFLG],[STARTDATE],[ENDFLG],[ENDDATE],[EXESTATUSC]) VALUES ( '";

                    // Concatenated, this gives orderid', 'seconds', 'hash, for example "12',
                    // '47109', 'ab12".
                    string[] w_param = { sqldt_G000_2, "', '", dbsttime.ToString(), "', '", w_loadstr };

                    cmd1 = DataCipher.EncryptString(string.Concat(w_param), this.GetCipherKey(), cipherLevel);

                    string w_cmd2 = "INSERT INTO T_EXTSRVHANDLERORDER ([ORDERID],[DATABASESC],[BASEFOLDERSC],[KIND],[PARM],[STANDTIME]," +
                                    "[ORDERFLG],[STARTFLG],[STARTDATE],[ENDFLG],[ENDDATE]) VALUES ( '";

                    // This uses the same input, key and level as cmd1.
                    cmd2 = DataCipher.EncryptString(string.Concat(w_param), this.GetCipherKey(), cipherLevel);

                    SqlCommand w_inSqlcmd = DataBaseOperator.GetSqlCommand(w_cmd1);
                    w_inSqlcmd.Parameters.Add("standtime", SqlDbType.NVarChar).Value = cmd1;
                    w_inSqlcmd.Parameters.Add("PARM", SqlDbType.NVarChar).Value = "";

                    // The same command runs twice, first with cmd1 and then with cmd2 in the
                    // standtime parameter.
                    int result = w_inSqlcmd.ExecuteNonQuery();

                    w_inSqlcmd.Parameters["standtime"].Value = cmd2;
                    w_inSqlcmd.Parameters["PARM"].Value = "";
                    int result2 = w_inSqlcmd.ExecuteNonQuery();

                    SqlCommand w_inSqlcmd2 = DataBaseOperator.GetSqlCommand("");
                    int w_result = w_inSqlcmd2.ExecuteNonQuery();
                    w_inSqlcmd2.CommandText = w_cmd2;
                    w_inSqlcmd2.Parameters.Add("PARM", SqlDbType.VarChar).Value = "";
                    // The raw, still-encrypted file bytes are stored, not the decrypted table.
                    w_inSqlcmd2.Parameters.Add("I_ANALYZEINFO", SqlDbType.Image).Value = w_loadfile;
                    int w_result2 = w_inSqlcmd2.ExecuteNonQuery();

                    // The shared RegInfo is replaced only after every insert above has run.
                    InsertSysSetting(w_loadfile);
                    InfoMessenger.Show(50, Sm.SMMsg.MSG0050, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// The order of checks decides the return code: fewer than 26 rows gives -2, no scalar
        /// gives 3, an empty folder 5, an empty version with a host name 4, a wrong last character
        /// 1, a version mismatch with a host name 2, any exception -1, and otherwise 0.
        /// </summary>
        internal static int ValidateRegistrationTable(DataTable confirmdata) {
            try {
                if (confirmdata.Rows.Count < 26) return -2;

                object vstupfilever = DataBaseOperator.GetSqlCommand("").ExecuteScalar();
                if (vstupfilever == null || vstupfilever == DBNull.Value) return 3;

                int maxcol = 26;
                string u_standversion_tmp;
                // Only column 1 of rows 22 and 24 is read, and only trailing spaces are stripped.
                u_standversion_tmp = Convert.ToString(confirmdata.Rows[22][1]);
                char[] folderch = { ' ' };
                string u_standversion = u_standversion_tmp.TrimEnd(folderch);

                string vfoldertmp = Convert.ToString(confirmdata.Rows[24][1]);
                char[] vreadernoch = { ' ' };
                string vfolder = vfoldertmp.TrimEnd(vreadernoch);

                string defhostname = "";
                // The host-name row is optional; with exactly 26 rows defhostname stays empty.
                if (confirmdata.Rows.Count > maxcol) {
                    string w_defhostname = Convert.ToString(confirmdata.Rows[maxcol][1]);
                    char[] hostnamech = { ' ' };
                    defhostname = w_defhostname.TrimEnd(hostnamech);
                }

                // Side effect: IsAlreadyRunning becomes true whenever the host name is empty.
                StartupApplication.IsAlreadyRunning = string.Equals(defhostname, "");

                if (vfolder == "") return 5;
                if (u_standversion == "") {
                    if (!string.Equals(defhostname, "")) return 4;
                }
                // After TrimEnd(' '), the lengths still differ only if leading whitespace or
                // trailing non-space whitespace remains.
                if (vfolder.Length != vfolder.Trim().Length) {
                    int lastch = vfolder[vfolder.Length - 1];
                    // The last character's code must equal GetDBTime1(), which is 8000 + 100 + 98
                    // = 8198; otherwise the code is 1.
                    if (lastch != GetDBTime1()) return 1;
                }
                // A version mismatch counts as an error only when a host name is present.
                if (u_standversion != Convert.ToString(vstupfilever).Trim()) {
                    if (!string.Equals(defhostname, "")) return 2;
                }
            } catch (Exception) {
                return -1;
            }
            return 0;
        }
        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        private static int GetDBTime1() {
            return GetDBTime2() + 100 + 98;
        }
        private static int GetDBTime2() {
            return 8000;
        }
        /// <summary>
        /// Codes 0 and 2 continue silently and code 1 shows message 210. Every other code,
        /// including -2, -1, 3, 4 and 5, shows message 214; both error paths return true.
        /// </summary>
        internal static bool ShowValidationError(int err) {
            switch (err) {
                case 0: return false;
                case 1: InfoMessenger.Show(210, "1", MessageBoxButton.OK, MessageBoxImage.Asterisk); return true;
                case 2: return false;
                default: InfoMessenger.Show(214, "3", MessageBoxButton.OK, MessageBoxImage.Asterisk); return true;
            }
        }
        /// <summary>
        /// On cancel FileName stays empty, so the path box keeps its previous text.
        /// </summary>
        private void btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "AXIS250項目ファイル（P*_NX??.reg） | P*_NX??.reg";
            ofd.Title = "登録ファイル";
            ofd.ShowDialog();
            if (!string.IsNullOrEmpty(ofd.FileName)) PathTextBox.Text = ofd.FileName;
        }
        /// <summary>
        /// A RegInfo fetched here because it was null is only passed to DebugTableData before the
        /// decrypted table overwrites it.
        /// </summary>
        private void InsertSysSetting(byte[] loaddata) {
            byte[] w_loaddata = null;
            if (StartupBase.SysObj.RegInfo == null) StartupBase.SysObj.RegInfo = DBFunc.GetSysSetting();
            DataBaseOperator.DebugTableData(StartupBase.SysObj.RegInfo);
            w_loaddata = DataCipher.Decrypt(loaddata, DataCipher.Bytes(CipherKey), CipherIndex, 1);
            StartupBase.SysObj.RegInfo = DataCipher.ToDataTable(DataCipher.Unpack(w_loaddata));
            DataTable dtx = StartupBase.SysObj.GetRegInfo();
        }

        /// <summary>
        /// The current RegInfo is saved and the decrypted table is swapped in just long enough for
        /// GetRegInfo to produce its result; then the old value is put back, so validation leaves
        /// the shared state unchanged.
        /// </summary>
        internal static DataTable LoadRegistration(byte[] loaddata) {
            byte[] w_loaddata = null;
            DataTable old = StartupBase.SysObj.RegInfo;
            w_loaddata = DataCipher.Decrypt(loaddata, DataCipher.Bytes(CipherKey), CipherIndex, 1);
            StartupBase.SysObj.RegInfo = DataCipher.ToDataTable(DataCipher.Unpack(w_loaddata));
            DataTable newdata = StartupBase.SysObj.GetRegInfo();
            StartupBase.SysObj.RegInfo = old;
            return newdata;
        }

        /// <summary>
        /// _contentLoaded makes repeat calls return early, so the XAML is loaded only once.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}
