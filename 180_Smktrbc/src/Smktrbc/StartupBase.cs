/*
 * Starts a ledger-checking module and runs its data checks. StartUp.Run records the namespace,
 * copies the backup executable, loads the menu row and options, then shows the filter window and
 * shuts the application down unless it is confirmed. Cmd reads menu settings from the shared Info
 * row, and Options reads system options and variables, so LoadOption must run before anything
 * reads Cmd or Options. Each ReportChecking check runs one numbered procedure and shows any
 * returned rows in a browse form with a column layout taken from Cmd.Fields. MaskedBox is a text
 * box that only accepts the characters listed in its InputMask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SysLib;
using JalroTra;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

namespace Smktrbc
{
    /// <summary>
    /// Entry class for the module. Run sets up state in a fixed order, and the grid helpers turn
    /// arrow keys into cell moves on a XamDataGrid.
    /// </summary>
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// One waiting form shared by the whole module. ReportChecking.Browse hides it before it
        /// opens each modal result window.
        /// </summary>
        public static FrmWaiting waiting = new FrmWaiting(1);
        /// <summary>
        /// Code of the menu whose browse layouts replace this menu's own. It stays empty when the
        /// menu row names none. GetLocWin also uses it to decide whether to set a help id.
        /// </summary>
        public static string menu_copy = "";

        /// <summary>
        /// The order matters here. LoadOption fills Cmd.Info, and GetLocWin reads Cmd.Bar from
        /// Cmd.Info, so the two calls cannot be swapped.
        /// </summary>
        public override void Run()
        {
            // Ghi nhan ten namespace
            Namespace = "Smktrbc";

            //Copy tep SmBackup.exe
            SysObj.SynchroFile(".", "SmBackup.exe");

            //Doc cac gia tri khai bao trong Option
            LoadOption();
            // Load Window
            SmktrbcLoc win = GetLocWin();

            // ShowDialog returns a nullable bool, so comparing with != true treats both false and
            // null (a closed window) as a cancel.
            if (win.ShowDialog() != true)
            {
                Application.Current.Shutdown();
            }
            Show();
        }

        #region Mot so ham bo tro

        /// <summary>
        /// Syvario doi thanh decimal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal ToDec(object value)
        {
            // Null and DBNull both map to 0, so an empty database cell reads as zero.
            if (value == null || value is DBNull)
                return 0;
            // This is an unboxing cast, so it only succeeds when the value is a boxed decimal. A
            // boxed int or double throws InvalidCastException instead of being converted.
            return (decimal)value;
        }

        #endregion
        private void Show()
        {
        }

        #region Xu ly su kien bat phim

        /// <summary>
        /// Takes the four arrow keys away from the grid's own handling and routes them through
        /// Moving. Every other key passes through untouched.
        /// </summary>
        private void oBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    e.Handled = true;
                    Moving(sender as XamDataGrid, e.Key);
                    break;
                default: break;
            }
        }

        private void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    e.Handled = true;
                    Moving(sender as XamDataGrid, e.Key);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Sends each arrow key to the helper that moves the active cell one step in that
        /// direction. Keys other than the four arrows do nothing.
        /// </summary>
        private void Moving(XamDataGrid view, Key key)
        {
            switch (key)
            {
                case Key.Down: MoveDown(view); break;
                case Key.Up: MoveUp(view); break;
                case Key.Left: MoveLeft(view); break;
                case Key.Right: MoveRight(view); break;
            }
        }

        /// <summary>
        /// Nothing happens when there is no active record or when it is already the first record
        /// (index 0).
        /// </summary>
        private void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null || view.ActiveRecord.Index <= 0)
                return;
            // Without an active cell, only the record selection moves up. With one, the cell in
            // the same field index on the record above becomes active, so the column is kept.
            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index - 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];

            // Editing starts on the new position, so typing goes straight into the cell.
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveDown(XamDataGrid view)
        {
            // The bound is the last index. For example, with 10 records the active index must be
            // below 9 before the move to the next record is made.
            if (view.ActiveRecord == null || view.ActiveRecord.Index >= view.Records.Count - 1)
                return;
            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index + 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Moves one field to the left within the same record. When there is no active cell, or it
        /// is already in field 0, the method returns without starting edit mode.
        /// </summary>
        private void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;

            // For example, an active cell in field 3 moves to field 2, while a cell in field 0
            // stays where it is.
            if (view.ActiveCell != null && view.ActiveCell.Field.Index > 0)
                view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];
            else
                return;

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Moves one field to the right within the same record. Like MoveLeft, it does nothing when
        /// no cell is active.
        /// </summary>
        private void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null)
                return;

            // The right edge is taken from the first field layout. With 6 fields, a cell at index
            // 5 stays where it is and a cell at index 4 moves to 5.
            if (view.ActiveCell != null && view.ActiveCell.Field.Index < view.FieldLayouts[0].Fields.Count - 1)
                view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];
            else
                return;

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
        #endregion
        #region General
        /// <summary>
        /// Fills Cmd.Info from the menu row for Menu_Id, then loads Options. Every Cmd property
        /// depends on Info being set here first.
        /// </summary>
        private void LoadOption()
        {
            Cmd.Info = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id); // Lay thong tin menu
            // The menu row must have a menu_copy column. The trimmed value decides whether another
            // menu's browse layouts are borrowed.
            menu_copy = Cmd.Info["menu_copy"].ToString().Trim();
            if (menu_copy != "")
            {
                // Only the vbrowse1 and ebrowse1 columns are copied over. The browse2 layouts and
                // all other settings still come from this menu's own row.
                DataRow menu_copy_row = LorlaNor.SysFunc.GetCommandInfo(SysObj, menu_copy);
                if (menu_copy_row != null)
                {
                    Cmd.Info["vbrowse1"] = menu_copy_row["vbrowse1"];
                    Cmd.Info["ebrowse1"] = menu_copy_row["ebrowse1"];
                }
            }
            // Options are loaded after the menu info, and this call fills the dates and input
            // masks in the static Options class.
            Options.Load(SysObj);             // Lay thong tin khai bao
        }

        /// <summary>
        /// Builds the filter window shown by Run. Its title is assigned twice, and the second
        /// value, the result of Cat_Dau applied to Cmd.Bar, is the one that stays.
        /// </summary>
        private SmktrbcLoc GetLocWin()
        {
            SmktrbcLoc win = new SmktrbcLoc();

            win.Title = Cmd.Bar;

            //Loc dau
            win.Title = LorlaNor.SysFunc.Cat_Dau(Cmd.Bar);
            if (!string.IsNullOrEmpty(menu_copy))
            {
                // The help id uses the first two characters of Menu_Id, so Menu_Id must be at
                // least two characters long, or Substring throws. The id is only set when
                // menu_copy is non-empty.
                JalroTra.ContextHelp.SetHelpId(win, "SmktrbcLoc_" + Menu_Id.Substring(0,2));
            }

            return win;
        }
        #endregion
    }

    /// <summary>
    /// Static view over the menu's DataRow. Every property reads a column of Info, so reading any
    /// of them before LoadOption has set Info fails.
    /// </summary>
    class Cmd
    {
        /// <summary>
        /// Set in LoadOption, and possibly changed there with browse layouts copied from the menu
        /// named in menu_copy.
        /// </summary>
        internal static DataRow Info { get; set; }
        /// <summary>
        /// Starts at 1 (summary) from the static constructor. Any other value makes Fields use the
        /// browse2 columns.
        /// </summary>
        internal static int ReportType { get; set; }

        static Cmd()
        {
            ReportType = 1; // Tong hop
        }

        /// <summary>
        /// When M_LAN is "V" the title column is read, and for any other value the title2 column is
        /// read. Bar follows the same rule.
        /// </summary>
        public static string Title
        {
            get { return StartupBase.M_LAN == "V" ? Info["title"].ToString() : Info["title2"].ToString(); }
        }

        public static string Bar
        {
            get { return StartupBase.M_LAN == "V" ? Info["bar"].ToString() : Info["bar2"].ToString(); }
        }

        public static string Procedure
        {
            get { return Info["procedure"].ToString(); }
        }

        public static string Store_proc
        {
            get { return Info["store_proc"].ToString(); }
        }

        public static string Vbrowse1
        {
            get { return Info["Vbrowse1"].ToString(); }
        }

        public static string Vbrowse2
        {
            get { return Info["Vbrowse2"].ToString(); }
        }

        public static string Ebrowse1
        {
            get { return Info["Ebrowse1"].ToString(); }
        }

        public static string Ebrowse2
        {
            get { return Info["Ebrowse2"].ToString(); }
        }

        public static string Rep_file
        {
            get { return Info["rep_file"].ToString(); }
        }

        public static string Parameter
        {
            get { return Info["parameter"].ToString(); }
        }

        private static string[] _fields;
        /// <summary>
        /// Splits the chosen browse string into one layout per check. ReportChecking reads the
        /// layouts by fixed position, 0 through 16, so the string must hold at least as many
        /// '|'-separated parts as the highest index used.
        /// </summary>
        public static string[] Fields
        {
            get
            {
                string browse = Vbrowse1;
                // The layout is picked by two choices. For "V" the result is Vbrowse1 or Vbrowse2,
                // and for any other language it is Ebrowse1 or Ebrowse2, depending on whether
                // ReportType is 1.
                if (StartupBase.M_LAN == "V")
                {
                    if (ReportType == 1)
                        browse = Vbrowse1;
                    else
                        browse = Vbrowse2;
                }
                else
                {
                    if (ReportType == 1)
                        browse = Ebrowse1;
                    else
                        browse = Ebrowse2;
                }

                // The string is split on every read, so a change to Info or ReportType takes
                // effect on the next access. For example, "a|b|c" gives ["a","b","c"].
                _fields = browse.Split('|');
                return _fields;
            }
        }
    }


    /// <summary>
    /// Static option values for the module. Load overwrites the starting values with the ones read
    /// from SysObj.
    /// </summary>
    static class Options
    {
        public static string Ma_nt0 = "VND"; // Ma nguyen te ghi so
        /// <summary>
        /// This initializer captures M_LAN when the class is first used. Load reads it again so the
        /// value matches the current language.
        /// </summary>
        public static string Language = StartupBase.M_LAN; // Ngon ngu hien hanh
        public static string ReportID = "";
        public static string ReportGroup = "";

        #region Tao moi. Mon_Ctkt.
        private static string Ip_gia;       // Input mask gia
        private static string Ip_gia_nt;    // Input mask gia nt
        private static string Ip_tien;      // Input mask tien
        private static string Ip_tien_nt;   // Input mask tien nt
        private static string Ip_sl;        // Input mask so luong

        private static string Num_separator;
        public static DateTime M_ngay_ky1;              // Ngay ky 1
        public static DateTime M_ngay_ks;               // Ngay chot so
        public static string M_TK_DU0 = "5,6,7,8,9";    // Tai khoan du vs TK khac 0

        /// <summary>
        /// The currency code and both dates are read outside the try block. A missing or mistyped
        /// value among them throws out of Load and out of LoadOption.
        /// </summary>
        internal static void Load(SysObject sysObj)
        {
            Ma_nt0 = (string)sysObj.GetOption("M_MA_NT0"); //Lay loai tien don vi
            Language = StartupBase.M_LAN;

            // Ngay cai dat
            M_ngay_ky1 = (DateTime)sysObj.GetSysVar("M_NGAY_KY1");
            M_ngay_ks = (DateTime)sysObj.GetSysVar("M_NGAY_KS");


            // Reads happen in order, and any exception silently ends the block. The failing option
            // and every option after it keep their earlier values, so if M_IP_TIEN fails, M_TK_DU0
            // stays "5,6,7,8,9".
            try
            {
                Num_separator = (string)sysObj.GetOption("M_NUM_SEPARATOR");
                //Input mask
                Ip_gia = (string)sysObj.GetOption("M_IP_GIA");
                Ip_gia_nt = (string)sysObj.GetOption("M_IP_GIA_NT");
                Ip_tien = (string)sysObj.GetOption("M_IP_TIEN");
                Ip_tien_nt = (string)sysObj.GetOption("M_IP_TIEN_NT");
                Ip_sl = (string)sysObj.GetOption("M_IP_SL");

                // So hieu tai khoan doi ung khi ghi TK CT hach toan 2 ben
                M_TK_DU0 = (string)sysObj.GetOption("M_TK_DU0");
            }
            catch (Exception) { }
        }
        #endregion
    }

    /// <summary>
    /// Define masked box editonly, only input with Input mask.
    /// </summary>
    public class MaskedBox : TextBox
    {
        public MaskedBox()
            : base()
        {
            this.TextAlignment = TextAlignment.Right;
        }

        #region Property

        /// <summary>
        /// Setting InputMask calls OnInputMaskChanged, which rebuilds ValidChars. The default value
        /// is "", and setting the property is what fills ValidChars.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty =
        DependencyProperty.Register("InputMask", typeof(string), typeof(MaskedBox),
            new UIPropertyMetadata("", new PropertyChangedCallback(OnInputMaskChanged)));
        // Valid chars

        private char[] ValidChars { get; set; }

        public string InputMask
        {
            get { return (string)GetValue(InputMaskProperty); }
            set { SetValue(InputMaskProperty , value);}
        }
        /// <summary>
        /// Turns the mask into the list of allowed characters. A mask of " 0,1,a " is trimmed, has
        /// its commas removed and is uppercased, which gives ['0','1','A'].
        /// </summary>
        private static void OnInputMaskChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Get valid chars
            (sender as MaskedBox).ValidChars = e.NewValue.ToString().Trim().Replace(",","").ToUpper().ToCharArray(); 
        }
        #endregion
        #region Override Method
        /// <summary>
        /// Filters keys before the text box sees them. Navigation keys pass, Space cycles through
        /// the allowed characters, and digit keys 0 to 3 replace the whole text. Every other key is
        /// marked handled.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Navigation and the special keys are only honoured with no modifier or with Shift
            // alone. Any other modifier combination blocks the key entirely.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.PageUp:
                    case Key.PageDown:
                    case Key.End:
                    case Key.Home:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    // Space does not insert a space. It replaces the text with the next allowed
                    // character. In read-only mode the method returns early, so it skips the caret
                    // reset and the base call.
                    case Key.Space:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        this.Text = this.GetNextChar(this.Text);
                        break;
                    // The digit is marked handled, so the key is not processed further. The text
                    // becomes that single digit only when the digit appears in the mask, and
                    // otherwise it is left unchanged.
                    case Key.D0:
                    case Key.NumPad0:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        if (this.ValidChars.Contains('0'))
                            this.Text = "0";
                        break;
                    case Key.D1:
                    case Key.NumPad1:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        if (this.ValidChars.Contains('1'))
                            this.Text = "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        if (this.ValidChars.Contains('2'))
                            this.Text = "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        e.Handled = true;
                        if (this.IsReadOnly)
                            return;
                        if (this.ValidChars.Contains('3'))
                            this.Text = "3";
                        break;
                    // All keys not listed are swallowed, which includes letters, Backspace and
                    // Delete. Allowed letters can only reach the text through Space cycling or
                    // text input that does not come from these keys.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // With Shift held, only the Tab, Enter, Escape and arrow keys pass. Every other
                // key is blocked.
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Enter:
                    case Key.Escape:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        break;
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else
                e.Handled = true;

            // After every key, the caret goes to the end of the trimmed text and nothing is
            // selected.
            this.SelectionStart = this.Text.Trim().Length;
            this.SelectionLength = 0;

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Rejects composed text when its first character is not in ValidChars. The comparison is
        /// case-sensitive against the uppercased mask, so a lowercase 'a' is refused even when the
        /// mask contains 'A'.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!this.ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Get next char from valid char
        /// </summary>
        /// <param name="currentChar"></param>
        /// <returns></returns>
        private string GetNextChar(string currentChar)
        {
            // When the text is blank, the first allowed character is returned. With ['0','1','2'],
            // an empty box becomes "0".
            if (currentChar.Trim() == "")
            {
                return ValidChars[0].ToString();
            }

            // Only the first non-blank character of the current text, uppercased, is compared with
            // the mask.
            char input = currentChar.Trim().ToUpper().ToCharArray()[0];
            // The lookup wraps around the mask. With ['0','1','2'], "1" becomes "2" and "2"
            // becomes "0".
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == input)
                    if (i == ValidChars.Length - 1)
                        return ValidChars[0].ToString();
                    else
                        return ValidChars[i + 1].ToString();
            }
            // When the current character is not in the mask, the text is returned unchanged, so
            // Space has no visible effect.
            return currentChar;
        }
        #endregion
    }
    /// <summary>
    /// Helper that checks a browse declaration against the columns of a query result.
    /// </summary>
    static class Utl
    {
        /// <summary>
        /// Kiem tra duoi query
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fieldList"></param>
        /// <returns></returns>
        public static bool Verify(System.Data.DataTable data, string fieldList)
        {
            // An empty table, a table with no columns, or an empty field list counts as valid, and
            // no message is shown.
            if (data == null || data.Columns.Count == 0) return true;
            if (fieldList == null || fieldList.Length == 0) return true;

            bool ok = false;
            bool ok1 = false;
            System.Data.DataColumnCollection cols = data.Columns;
            // Entries are separated by ';', and each entry is split on ':'. Only the part before
            // the first ':' is taken as the column name.
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] fi;
            foreach (string s in fields)
            {
                fi = s.Split(":".ToCharArray());
                ok1 = false;
                // Column names are compared with ==, which is an exact, case-sensitive match.
                for (int i = 0; i < cols.Count;i++ )
                    if (cols[i].ColumnName == fi[0])
                    {
                        ok1 = true;
                        break;
                    }
                // The results are OR-ed together, so one matching entry is enough. For example,
                // "ma_kh:100;xx:50" passes when the table has a ma_kh column, even though xx is
                // missing.
                ok |= ok1;
            }
            // On failure a message box is shown before false is returned.
            if (!ok)
                MessageBox.Show("Khai báo str Browse không đúng.");
            return ok;
        }

    }

    #region CheckBox Editor
    /// <summary>
    /// Check box editor that starts out checked and aligned to the left.
    /// </summary>
    class CheckEditor : CheckBox
    {
        public CheckEditor()
        {
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.IsChecked = true;
        }
    }
    #endregion

    /// <summary>
    /// Runs the data checks, one database procedure each. Any rows a check returns are shown in a
    /// modal browse form before the method returns.
    /// </summary>
    class ReportChecking
    {
        /// <summary>
        /// Only ever set to true, inside IsContinue. Nothing in this class clears it.
        /// </summary>
        public static bool HasError { get; set; }
        /// <summary>
        /// The procedure name is placed in the EXEC text with string.Format, and the five values
        /// are bound as parameters. A name like "Smktrbc;2" uses the SQL Server syntax for numbered
        /// procedures.
        /// </summary>
        private static DataSet Query(int nam, int ky1, int ky2, string ma_dvcs, string sp, string mau_bc)
        {
            string query = "EXEC {0} @Nam, @Ky1, @Ky2, @Ma_dvcs, @Mau_bc";
            query = string.Format(query, sp);
            SqlCommand sqlCommand = new SqlCommand(query);
            sqlCommand.Parameters.Add("@Nam", SqlDbType.Int).Value = nam;
            sqlCommand.Parameters.Add("@Ky1", SqlDbType.Int).Value = ky1;
            sqlCommand.Parameters.Add("@Ky2", SqlDbType.Int).Value = ky2;
            sqlCommand.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            sqlCommand.Parameters.Add("@Mau_bc", SqlDbType.VarChar).Value = mau_bc;
            DataSet ds = StartupBase.SysObj.ExcuteReader(sqlCommand);
            return ds;
        }

        /// <summary>
        /// Hides the shared waiting form, then opens the browse form modally. The call does not
        /// return until the user closes the form.
        /// </summary>
        private static void Browse(DataView data, string title, string strBrowse)
        {
            StartUp.waiting.Hide();
            LorlaNor.SM.FormBrowse.FormBrowse fb = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, data, strBrowse);
            fb.frmBrw.Title = title;
            fb.frmBrw.LanguageID = "SmktrbcBrowse";
            fb.frmBrw.ActiveMainForm = false;
            fb.ShowDialog();
        }

        /// <summary>
        /// Marks that a check found rows and always returns true. Because of this, a check never
        /// returns false, whether or not it found rows.
        /// </summary>
        private static bool IsContinue()
        {
            HasError = true;
            return true;
        }
        /// <summary>
        /// This is the pattern every single-table check follows. It runs its numbered procedure,
        /// returns true at once when there is no table or no row, and otherwise browses table 0
        /// with its own layout index and calls IsContinue.
        /// </summary>
        public static bool Chk_Ct00_Tk_th(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;2", "");
            // A null result, a result with no tables, or an empty first table means the check
            // passed, and HasError is left unchanged.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Cac chung tu dinh khoan vao tai khoan tong hop";
            if (StartupBase.M_LAN != "V")
                title = "Check entries in general  journal";
            // Procedure ;2 uses layout 0. Each later check moves up by one, so ;3 uses 1 and ;11
            // uses 9.
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[0]);
            return IsContinue();
        }

        public static bool Chk_CT00_Vnd_le(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;3", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu tien VND le";
            if (StartupBase.M_LAN != "V")
                title = "Odd money of VND list";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[1]);
            return IsContinue();
        }

        public static bool Chk_ct00_ps(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;4", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu co ps no khac ps co";
            if (StartupBase.M_LAN != "V")
                title = "Check data posted to GL";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[2]);
            return IsContinue();

        }

        public static bool Chk_ma_kh_cn(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;5", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Cac chung tu khong hop le (tk la tk dorsarel no nhung khong co ma khach)";
            if (StartupBase.M_LAN != "V")
                title = "Invalid vouchers (accounts receivable/payable with no customer/supplier code)";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[3]);
            return IsContinue();

        }

        public static bool Chk_Sd_Kh(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;6", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach cac tk khong hop le trong tep so du dorsarel no";
            if (StartupBase.M_LAN != "V")
                title = "Account list invalid in balance customer";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[4]);
            return IsContinue();
        }

        public static bool Chk_Sc_SK(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;7", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu lech giua so cai va the kho";
            if (StartupBase.M_LAN != "V")
                title = "List of vouchers having differences between GL and stock card";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[5]);
            return IsContinue();
        }

        public static bool Chk_Tkvt_70(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;8", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Cac dinh khoan cua vat tu khac voi khai bao trong dmvt";
            if (StartupBase.M_LAN != "V")
                title = "List of vouchers having diference between inventory account and account was defined in item list";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[6]);
            return IsContinue();
        }

        public static bool Chk_Sd_Vt(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;9", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach cac ma kho khong hop le";
            if (StartupBase.M_LAN != "V")
                title = "Invalid site code list";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[7]);
            return IsContinue();
        }

        public static bool Chk_Sc_GT(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;10", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu lech giua so cai va thue";
            if (StartupBase.M_LAN != "V")
                title = "List of vouchers having differences between GL and VAT";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[8]);
            return IsContinue();
        }

        public static bool Check_cktk(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;11", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach tai khoan chua ket syvario cuoi ky";
            if (StartupBase.M_LAN != "V")
                title = "List of accounts having unposted closing balance";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[9]);
            return IsContinue();
        }

        public static bool Chk_Post_Sc_Sk(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;12", "");
            // The && binds tighter than ||. The method returns early when there are fewer than two
            // tables, or when both tables are empty.
            if (ds == null || ds.Tables.Count < 2 || ds.Tables[0].Rows.Count == 0 && ds.Tables[1].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu hach toan so cai chua hach toan so kho";
            if (StartupBase.M_LAN != "V")
                title = "List of vouchers posted to GL but unposted to stock";
            // Each table is shown on its own and only when it has rows. Table 0 uses layout 10 and
            // table 1 uses layout 11, so at most two forms open in turn.
            if (ds.Tables[0].Rows.Count > 0)
                Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[10]);
            title = "Danh sach chung tu hach toan so kho chua hach toan so cai";
            if (StartupBase.M_LAN != "V")
                title = "List of vouchers posted to stock but unposted to GL";
            if (ds.Tables[1].Rows.Count > 0)
                Browse(ds.Tables[1].DefaultView, title, Cmd.Fields[11]);

            return IsContinue();
        }

        public static bool Chk_HT_TK_VT(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;13", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach chung tu hach toan tk vt khong hop le";
            if (StartupBase.M_LAN != "V")
                title = "List of irregular vouchers recording inventory account";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[12]);
            return IsContinue();
        }

        public static bool CheckTon_CDVT_CdNtxt(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;14", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach vat tu chenh lech nhap truoc xuat truoc va ton kho";
            if (StartupBase.M_LAN != "V")
                title = "List of items having difference between FIFO and stock";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[13]);
            return IsContinue();
        }

        public static bool CheckDuTkBy(int nam, int ky1, int ky2, string ma_dvcs, string mau_bc)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;15", mau_bc);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach tai khoan co so du nhung khong tham gia tinh toan bat ky chi tieu nao";
            if (StartupBase.M_LAN != "V")
                title = "Accounts list having balance do not take part in calculating";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[14]);
            return IsContinue();
        }

        public static bool CheckTkLuongTinh(int nam, int ky1, int ky2, string ma_dvcs, string mau_bc)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;16", mau_bc);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Danh sach tai khoan luong tinh nhung chi khai bao 1 ve";
            if (StartupBase.M_LAN != "V")
                title = "Acounts list with balances in 2 sides taking part in calculating by only 1 side";
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[15]);
            return IsContinue();
        }

        public static bool CheckHDA_PT1(int nam, int ky1, int ky2, string ma_dvcs)
        {
            DataSet ds = Query(nam, ky1, ky2, ma_dvcs, "Smktrbc;17", "");
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            string title = "Chung tu ban hang khac thu tien";
            if (StartupBase.M_LAN != "V")
                title = "List of items having difference between sale order and receipt";
            // Procedure ;17 uses layout 16, the highest index read. Cmd.Fields needs at least 17
            // parts, or this line throws when rows are found.
            Browse(ds.Tables[0].DefaultView, title, Cmd.Fields[16]);
            return IsContinue();
        }
    }  

}
