/*
 * Runs a results report. It shows a filter dialog, runs a stored procedure with the chosen filter
 * and kind, and decrypts the encrypted question and answer columns of the first result table. It
 * then shows those rows in a browse grid, with totals taken from the second table. Run builds a
 * one-row filter table and opens FormLoc, handing it this instance. CallReport loads the data into
 * the shared static DataSet and either creates the browse form or, on reload, rebinds the existing
 * one. Once the browse form loads, its grid gets a detail panel that each activated row fills, and
 * the form's CTRL_R and CTRL_L events rerun the query or bring the filter back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using System.Windows.Media;
using System.Security.Cryptography;
using System.IO;

using Infragistics.Windows.Editors.Events;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;
using SmErrorLib;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace Beldanoct
{
    /// <summary>
    /// Keeps its state in static fields so the static handlers and the instance methods share the
    /// same filter table, DataSet and browse form.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string M_IP_TIEN = null;
        public static string M_IP_TIEN_NT = null;
        public static string M_MA_NT0 = null;

        /// <summary>
        /// Created on the first load in CallReport and reused by every reload, which only rebinds
        /// its grid.
        /// </summary>
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static FormLoc _frmLoc;
        /// <summary>
        /// One-row filter table bound to FormLoc; its kieu column is also read in
        /// GrdBrowse_RecordActivated to choose the panel header and whether answer values are
        /// shown.
        /// </summary>
        private static System.Data.DataTable loccontext;
        private static string strstore;
        public static string Title = "";
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// After CallReport runs, this holds table1, the decrypted detail rows, and table2, whose
        /// first row supplies the summary values.
        /// </summary>
        public static DataSet dsBeldanoct = new DataSet();
        private static int KindStyleReport = -1;
        /// <summary>
        /// Last filter string passed to CallReport, reused when the CTRL_R handler reloads.
        /// </summary>
        public static string advance = string.Empty;
        private static string strBrowse = string.Empty;
        public static DataTable dtInfo;
        public static string M_User_name = string.Empty;
        /// <summary>
        /// Menu row for the current command; it supplies the bar/bar2 titles and the
        /// Vbrowse1/Ebrowse1 layout strings.
        /// </summary>
        public static DataRow CommandInfo;
        public static string tk = string.Empty, tentk = string.Empty;
        public static int mMauBC = 0;

        /// <summary>
        /// Builds the filter table with empty codes, the current user and kieu 1, then opens
        /// FormLoc modally; any exception is logged rather than thrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "Beldanoct";

            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.Menu_Id);

                // Takes the user from the first row of SysObj.UserInfo, which must exist, or the
                // catch logs the failure.
                M_User_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                if (CommandInfo != null)
                {
                    // Language code V selects the bar column, any other language bar2.
                    StartUp.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));
                    loccontext = new System.Data.DataTable("Filter");
                    loccontext.Columns.Add(new System.Data.DataColumn("ma_hoc_phan", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_hoc_phan", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_hoc_phan2", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ma_menu", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_menu", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_menu2", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ma_bac", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_bac", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ten_bac2", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("ma_nsd", typeof(string)));
                    loccontext.Columns.Add(new System.Data.DataColumn("kieu", typeof(int)));

                    // Values follow column order, so the user name lands in ma_nsd and 1 in kieu;
                    // adding a column means extending this row in the same position.
                    loccontext.Rows.Add("", "", "", "", "", "", "", "", "", M_User_name, 1);

                    _frmLoc = new FormLoc();
                    // Gives the form this instance through Xuly before it is shown.
                    _frmLoc.Xuly = this;
                    _frmLoc.DataContext = loccontext;
                    StartUp.Title = (StartupBase.M_LAN.ToString().Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()));
                    (_frmLoc).Title = Title;
                    // Blocks until the dialog closes; on the first load, CallReport closes this
                    // form after the browse form returns.
                    _frmLoc.ShowDialog();

                    // When the module is not hosted inside ZalnoVel, closing the filter dialog
                    // also ends the application.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Fills each row's plain-text columns by decrypting the matching k-prefixed byte column,
        /// using that row's para1 as key and para2 as IV. The question columns are filled only when
        /// their encrypted columns exist, but the four answer columns are required; a DBNull in any
        /// of them fails the byte[] cast and stops the loop.
        /// </summary>
        public static void DecryptData(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                if (dt.Columns.Contains("kten_cau_hoi"))
                    dr["ten_cau_hoi"] = DecryptStringFromBytes((byte[])dr["kten_cau_hoi"], (byte[])dr["para1"], (byte[])dr["para2"]);
                if (dt.Columns.Contains("kten_cau_hoi2"))
                    dr["ten_cau_hoi2"] = DecryptStringFromBytes((byte[])dr["kten_cau_hoi2"], (byte[])dr["para1"], (byte[])dr["para2"]);

                dr["da_chuoi1"] = DecryptStringFromBytes((byte[])dr["kda_chuoi1"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["da_chuoi2"] = DecryptStringFromBytes((byte[])dr["kda_chuoi2"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["da_so1"] = DecryptStringFromBytes((byte[])dr["kda_so1"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["da_ngay1"] = DecryptStringFromBytes((byte[])dr["kda_ngay1"], (byte[])dr["para1"], (byte[])dr["para2"]);
            }
            // Marks the filled values as unchanged, so RowState does not report them as Modified.
            dt.AcceptChanges();
        }
        /// <summary>
        /// Decrypts with RijndaelManaged defaults: CBC mode, PKCS7 padding and a 128-bit block. The
        /// IV must therefore be 16 bytes and the key 16, 24 or 32 bytes, or setting them throws a
        /// CryptographicException. A key or IV that differs from the ones used to encrypt normally
        /// fails at the padding check while the stream is read.
        /// </summary>
        static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.    
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold    
            // the decrypted text.    
            string plaintext = null;

            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {

                // Provide the Key and IV.    
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                //Define the decryption algorithm to be used.    
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.                
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    // Reading pulls the cipher bytes through the decryptor, and the padding is
                    // removed when the final block is read.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes as UTF-8 unless a byte-order mark says otherwise.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream    
                            // and place them in a string.    
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext.Trim();
        }
        /// <summary>
        /// Runs the report procedure with the filter string and kind, then either builds the browse
        /// form or rebinds the existing grid to the new data. Both paths then lock editing, write
        /// the summary rows and queue selection of the first record. Kind 1 takes the first browse
        /// layout segment and two summary rows; any other kind takes the second segment and one
        /// wider row. On the first load it blocks in ShowDialog and closes FormLoc afterwards.
        /// </summary>
        public void CallReport(bool isFirstLoad, string _advance, int kieu)
        {
            strstore = "GetKqChecklt";
            // Runs outside the try, so a layout string without a second segment throws to the
            // caller when kieu is not 1.
            strBrowse = GetTableShow(kieu);
            advance = _advance;
            try
            {
                cmd = new SqlCommand();
                // The procedure name is bound as a parameter; SQL Server EXEC accepts a variable
                // that holds a procedure name, so strstore decides what runs.
                cmd.CommandText = "EXEC @store @advance, @kieu";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                cmd.Parameters.Add("@kieu", SqlDbType.Int).Value = kieu;
                if (isFirstLoad)
                {
                    // Cleared first, so the incoming tables can take the names table1 and table2
                    // without clashing with the previous load.
                    dsBeldanoct.Tables.Clear();
                    DataSet tmpds = DalnoLio.Sql.ExcuteReader(cmd);

                    // The target columns must exist before DecryptData writes into them.
                    tmpds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_chuoi1", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_chuoi2", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_so1", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_ngay1", typeof(string)));
                    DecryptData(tmpds.Tables[0]);

                    DataTable dt1 = tmpds.Tables[0];
                    dt1.TableName = "table1";
                    // A DataTable can belong to only one DataSet, so it is removed from tmpds
                    // before being added. The removal also shifts the next table to index 0, which
                    // is why dt2 is read from Tables[0] again.
                    tmpds.Tables.Remove(dt1);
                    dsBeldanoct.Tables.Add(dt1);

                    DataTable dt2 = tmpds.Tables[0];
                    dt2.TableName = "table2";
                    tmpds.Tables.Remove(dt2);
                    dsBeldanoct.Tables.Add(dt2);

                    if ((dsBeldanoct != null) && (dsBeldanoct.Tables.Count > 0))
                    {
                        // Builds the browse form over table1 and hooks its CTRL_R and CTRL_L
                        // events to the reload and filter handlers.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(dsBeldanoct.Tables["table1"].DefaultView, strBrowse);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        // Rows whose ftag column is "1" get the form's tag row color.
                        oBrowse.SetRowColorByTag("ftag", "1");
                    }
                }
                else
                {
                    dsBeldanoct.Tables.Clear();
                    DataSet tmpds = Sql.ExcuteReader(cmd);

                    tmpds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_chuoi1", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_chuoi2", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_so1", typeof(string)));
                    tmpds.Tables[0].Columns.Add(new DataColumn("da_ngay1", typeof(string)));
                    DecryptData(tmpds.Tables[0]);

                    DataTable dt1 = tmpds.Tables[0];
                    dt1.TableName = "table1";
                    tmpds.Tables.Remove(dt1);
                    dsBeldanoct.Tables.Add(dt1);

                    DataTable dt2 = tmpds.Tables[0];
                    dt2.TableName = "table2";
                    tmpds.Tables.Remove(dt2);
                    dsBeldanoct.Tables.Add(dt2);

                    // Reload path: the form keeps its window, so the old field layout is dropped
                    // and a new one is built from strBrowse against the new table before the data
                    // source is rebound.
                    oBrowse.DataGrid.FieldLayouts.Clear();                    
                    FieldLayout settings = LorlaNor.SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, strBrowse, dsBeldanoct.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(settings);
                    LorlaNor.SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, strBrowse);
                    oBrowse.DataGrid.DataSource = dsBeldanoct.Tables[0].DefaultView;
                }
                // These three columns are locked field by field; the next step also turns editing
                // off for the whole grid.
                List<string> colNotEdit = new List<string> { "dung", "sai", "bo_qua" };

                foreach (Infragistics.Windows.DataPresenter.Field field in (oBrowse.DataGrid as BasicGridView).FieldLayouts[0].Fields)
                {
                    if (colNotEdit.Any(x => x == field.Name))
                    {
                        field.Settings.AllowEdit = false;
                    }
                }
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                (oBrowse.frmBrw as System.Windows.Window).Title = Title;

                // Summaries defined by the layout are cleared, so only the value summary rows
                // added below appear.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
                // Values come from the first row of table2, which must exist; an empty cell shows
                // "0", or "00:00:00" for time cells. For kind 1 the totals row puts tt under
                // thoi_gian. A rate row follows with a fixed 100 under tong, so a tl_dung of 75
                // appears beside it under dung.
                if (kieu == 1)
                {
                    // Column names and values pair by position, so the language-dependent label
                    // goes under ma_bac.
                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "thoi_gian" },
                                          new string[] {  StartupBase.M_LAN == "V" ? "Cộng:" : "Total:",string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tong"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tong"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["dung"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["dung"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["sai"].ToString()) ? "0"  : dsBeldanoct.Tables[1].Rows[0]["sai"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["bo_qua"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["bo_qua"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tt"].ToString()) ? "00:00:00" : dsBeldanoct.Tables[1].Rows[0]["tt"].ToString()});
                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "thoi_gian" },
                                          new string[] {  StartupBase.M_LAN == "V" ? "Tỷ lệ:" : "Rate:","100",
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_dung"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tl_dung"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_sai"].ToString()) ? "0"  : dsBeldanoct.Tables[1].Rows[0]["tl_sai"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_bo_qua"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tl_bo_qua"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tt_tb"].ToString()) ? "00:00:00" : dsBeldanoct.Tables[1].Rows[0]["tt_tb"].ToString()});
                }
                else
                {
                    // Other kinds show totals and rates in one row across ten columns, using the
                    // tt and rate columns directly.
                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "tt", "tl_dung", "tl_sai", "tl_bo_qua", "tt_tb" },
                          new string[] {  StartupBase.M_LAN == "V" ? "Cộng:" : "Total:",string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tong"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tong"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["dung"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["dung"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["sai"].ToString()) ? "0"  : dsBeldanoct.Tables[1].Rows[0]["sai"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["bo_qua"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["bo_qua"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tt"].ToString()) ? "00:00:00" : dsBeldanoct.Tables[1].Rows[0]["tt"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_dung"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tl_dung"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_sai"].ToString()) ? "0"  : dsBeldanoct.Tables[1].Rows[0]["tl_sai"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tl_bo_qua"].ToString()) ? "0" : dsBeldanoct.Tables[1].Rows[0]["tl_bo_qua"].ToString(),
                                                          string.IsNullOrEmpty(dsBeldanoct.Tables[1].Rows[0]["tt_tb"].ToString()) ? "00:00:00" : dsBeldanoct.Tables[1].Rows[0]["tt_tb"].ToString()});
                }
                // Loaded adds the detail panel under the grid; RecordActivated keeps that panel in
                // step with the selected row.
                oBrowse.FormBrowse_Loaded += OBrowse_FormBrowse_Loaded;
                oBrowse.frmBrw.oBrowse.RecordActivated += GrdBrowse_RecordActivated;
                // Queued at Background priority so it runs after pending layout work. Clearing
                // ActiveRecord first makes the assignment a change, so RecordActivated fills the
                // panel for the first row even if that row was already active.
                _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
                {

                    if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = null;

                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
                // The browse dialog blocks here, and the filter form is closed only once it
                // returns.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Beldanoct_1";
                    oBrowse.ShowDialog();
                    _frmLoc.Close();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        /// <summary>
        /// Moves the data grid from its parent panel into a new two-row Grid: a star row for the
        /// grid and a 200-pixel row for a group box. The new Grid goes back at the grid's old
        /// index, row and column. The group box holds a six-row layout: question text in row 0,
        /// single-column text rows in rows 1 and 2, and collapsed check box rows in rows 3 and 4.
        /// GrdBrowse_RecordActivated finds these controls by child index, so their order must stay
        /// as built here.
        /// </summary>
        private void OBrowse_FormBrowse_Loaded(object sender, EventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid grid = oBrowse.frmBrw.oBrowse;
            var panel = System.Windows.Media.VisualTreeHelper.GetParent(grid) as Panel;
            // Without a Panel parent there is nowhere to insert the wrapper, so the layout is left
            // unchanged.
            if (panel == null) return;

            int indexPosition = panel.Children.IndexOf(grid);
            int gridRow = Grid.GetRow(grid);
            int gridColumn = Grid.GetColumn(grid);
            // The grid's index, row and column are read first so the wrapper can take its place.
            // The grid is then removed before being added to newGrid, because a WPF element can
            // have only one parent.
            panel.Children.Remove(grid);

            Grid newGrid = new Grid();

            newGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Fixed height for the detail panel; the data grid takes the remaining space.
            newGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(200) });

            newGrid.Children.Add(grid);
            Grid.SetRow(grid, 0);

            GroupBox grp = new System.Windows.Controls.GroupBox();
            grp.Header = StartupBase.M_LAN.Equals("V") ? "Câu hỏi và đáp án đã chọn" : "Selected questions and answers";
            grp.Margin = new Thickness(12, 0, 12, 12);
            grp.BorderThickness = new Thickness(1);
            grp.BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));

            DalnoLio.GridLayout layout = new DalnoLio.GridLayout();
            layout.Name = "grdnoindung";
            layout.RowCount = 6;
            layout.RowHeights = "25,25,25,25,25,*";
            layout.Margin = new Thickness(30, 10, 0, 0);
            grp.Content = layout;

            TextBlock txtNoidung = new TextBlock();
            txtNoidung.TextWrapping = TextWrapping.Wrap;

            // Child 0 of layout; RecordActivated reads it as the question text.
            layout.Children.Add(txtNoidung);

            DalnoLio.GridLayout layoutNoi_dung = new DalnoLio.GridLayout { ColumnCount = 1, ColumnWidths = "*" };
            layoutNoi_dung.SetValue(Grid.RowProperty, 1);
            // Child 1, in row 1; its TextBlock is the first answer line in RecordActivated.
            layout.Children.Add(layoutNoi_dung);

            TextBlock txtNoi_dung = new TextBlock();
            txtNoi_dung.SetValue(Grid.ColumnProperty, 0);
            txtNoi_dung.TextWrapping = TextWrapping.Wrap;
            layoutNoi_dung.Children.Add(txtNoi_dung);

            DalnoLio.GridLayout layoutno = new DalnoLio.GridLayout { ColumnCount = 1, ColumnWidths = "*" };
            layoutno.SetValue(Grid.RowProperty, 2);
            // Child 2, in row 2; its TextBlock holds the second answer line, which is shown only
            // for C2 rows.
            layout.Children.Add(layoutno);

            TextBlock txtno = new TextBlock();
            txtno.SetValue(Grid.ColumnProperty, 0);
            txtno.TextWrapping = TextWrapping.Wrap;
            layoutno.Children.Add(txtno);

            DalnoLio.GridLayout layoutdung = new DalnoLio.GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            layoutdung.SetValue(Grid.RowProperty, 3);
            // Rows 3 and 4 hold disabled, collapsed check boxes and texts that nothing in this
            // class makes visible.
            layout.Children.Add(layoutdung);

            System.Windows.Controls.CheckBox chk_dung = new CheckBox();
            chk_dung.IsChecked = false;
            chk_dung.IsEnabled = false;
            chk_dung.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            layoutdung.Children.Add(chk_dung);
            chk_dung.Visibility = System.Windows.Visibility.Collapsed;

            TextBlock txt_dung = new TextBlock();
            txt_dung.SetValue(Grid.ColumnProperty, 1);
            layoutdung.Children.Add(txt_dung);
            txt_dung.Visibility = System.Windows.Visibility.Collapsed;

            DalnoLio.GridLayout layoutsai = new DalnoLio.GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            layoutsai.SetValue(Grid.RowProperty, 4);
            layout.Children.Add(layoutsai);
            System.Windows.Controls.CheckBox chk_sai = new CheckBox();
            chk_sai.IsChecked = false;
            chk_sai.IsEnabled = false;
            chk_sai.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            layoutsai.Children.Add(chk_sai);
            chk_sai.Visibility = System.Windows.Visibility.Collapsed;

            TextBlock txt_sai = new TextBlock();
            txt_sai.Text = "";
            txt_sai.SetValue(Grid.ColumnProperty, 1);
            layoutsai.Children.Add(txt_sai);
            txt_sai.Visibility = System.Windows.Visibility.Collapsed;

            newGrid.Children.Add(grp);
            Grid.SetRow(grp, 1);

            Grid.SetRow(newGrid, gridRow);
            Grid.SetColumn(newGrid, gridColumn);
            // Inserting at the old index keeps the sibling order of the parent panel.
            panel.Children.Insert(indexPosition, newGrid);

        }
        /// <summary>
        /// Parses the value's text as a boolean; bool.TryParse accepts True or False in any letter
        /// case with surrounding spaces, and anything else gives false.
        /// </summary>
        private bool GetDapAn(object da)
        {
            bool val = false;
            bool.TryParse(da.ToString(), out val);
            return val;
        }
        /// <summary>
        /// Fills the detail panel from the activated data row. Answer type C1 shows one answer
        /// line, and its two text prefixes swap when ma_hoc_phan is DMT2. Answer type C2 shows two
        /// lines, prefixed "Ghi nợ Tk" and "Ghi có Tk". The values from xda_chuoi1 and xda_chuoi2
        /// are appended only when the filter's kieu is 1; otherwise just the prefix appears. Any
        /// other answer type leaves the texts and visibilities from the previous row.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                DalnoLio.BasicGridView grdBrowse = sender as DalnoLio.BasicGridView;
                // Only data records go further; other record types carry no DataRowView to read.
                if (grdBrowse.ActiveRecord != null && grdBrowse.ActiveRecord.Index >= 0 && grdBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    // Expects the nearest Grid ancestor to be the wrapper built in
                    // OBrowse_FormBrowse_Loaded, whose child 1 is the group box.
                    var grid = DalnoLio.Form.FindParent<Grid>(grdBrowse);

                    GroupBox grp = grid.Children[1] as GroupBox;
                    GridLayout layout = grp.Content as GridLayout;
                    DataRowView row_SelectedIndex = ((grdBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView);

                    TextBlock txtNoidung = (layout.Children[0] as TextBlock);

                    GridLayout layoutno = (layout.Children[2] as GridLayout);
                    // Child 1 is the single-column layout in row 1, so txtdung is the first answer
                    // line.
                    GridLayout layoutdung = (layout.Children[1] as GridLayout);
                    TextBlock txtno = (layoutno.Children[0] as TextBlock);
                    TextBlock txtdung = (layoutdung.Children[0] as TextBlock);
                    grp.Header = loccontext.Rows[0]["kieu"].ToString().Trim().Equals("1") ? (StartupBase.M_LAN.Equals("V") ? "Câu hỏi và đáp án đã chọn" : "Selected questions and answers") : (StartupBase.M_LAN.Equals("V") ? "Câu hỏi" : "Questions");
                    if (row_SelectedIndex["loai_dap_an"].ToString().Trim().Equals("C1"))
                    {
                        txtdung.Visibility = System.Windows.Visibility.Visible;
                        txtno.Visibility = System.Windows.Visibility.Collapsed;
                        if (row_SelectedIndex["ma_hoc_phan"].ToString().Trim() != "DMT2")
                        {
                            txtNoidung.Text = "Tên của Tk: " + row_SelectedIndex["ten_cau_hoi"].ToString().Trim() + (string.IsNullOrEmpty(row_SelectedIndex["ghi_chu"].ToString().Trim()) ? "" : " (" + row_SelectedIndex["ghi_chu"].ToString().Trim() + ")");
                            txtdung.Text = "Số hiệu của Tk: " + (loccontext.Rows[0]["kieu"].ToString().Trim().Equals("1") ? row_SelectedIndex["xda_chuoi1"].ToString().Trim() : "");
                        }
                        else
                        {
                            txtNoidung.Text = "Số hiệu của Tk: " + row_SelectedIndex["ten_cau_hoi"].ToString().Trim() + (string.IsNullOrEmpty(row_SelectedIndex["ghi_chu"].ToString().Trim()) ? "" : " (" + row_SelectedIndex["ghi_chu"].ToString().Trim() + ")");
                            txtdung.Text = "Tên của Tk: " + (loccontext.Rows[0]["kieu"].ToString().Trim().Equals("1") ? row_SelectedIndex["xda_chuoi1"].ToString().Trim() : "");
                        }
                    }
                    else if (row_SelectedIndex["loai_dap_an"].ToString().Trim().Equals("C2"))
                    {
                        txtdung.Visibility = System.Windows.Visibility.Visible;
                        txtno.Visibility = System.Windows.Visibility.Visible;
                        txtNoidung.Text = row_SelectedIndex["ten_cau_hoi"].ToString().Trim() + (string.IsNullOrEmpty(row_SelectedIndex["ghi_chu"].ToString().Trim()) ? "" : " (" + row_SelectedIndex["ghi_chu"].ToString().Trim() + ")");
                        txtdung.Text = "Ghi nợ Tk " + (loccontext.Rows[0]["kieu"].ToString().Trim().Equals("1") ? row_SelectedIndex["xda_chuoi1"].ToString().Trim() : "");
                        txtno.Text = "Ghi có Tk " + (loccontext.Rows[0]["kieu"].ToString().Trim().Equals("1") ? row_SelectedIndex["xda_chuoi2"].ToString().Trim() : "");
                    }

                    // Each text is measured at its current width with height capped at 150, and
                    // its row gets 10 pixels more than the desired height. A text that wants 32
                    // pixels makes a 42-pixel row, and no row exceeds 160.
                    txtNoidung.Measure(new System.Windows.Size(txtNoidung.ActualWidth, 150));
                    layout.RowDefinitions[0].Height = new GridLength(10 + txtNoidung.DesiredSize.Height);

                    txtdung.Measure(new System.Windows.Size(txtdung.ActualWidth, 150));
                    layout.RowDefinitions[1].Height = new GridLength(10 + txtdung.DesiredSize.Height);

                    txtno.Measure(new System.Windows.Size(txtno.ActualWidth, 150));
                    layout.RowDefinitions[2].Height = new GridLength(10 + txtno.DesiredSize.Height);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Returns 0 for null, for a value whose text is empty, and for text that decimal.TryParse
        /// rejects under the current culture; otherwise it returns the parsed value.
        /// </summary>
        public static decimal DecimalTryCast(object value)
        {
            if (value == null)
                return 0;
            if (string.IsNullOrEmpty(value.ToString()))
                return 0;
            decimal result;
            result = 0;
            decimal.TryParse(value.ToString(), out result);

            return result;
        }
        /// <summary>
        /// Picks the browse layout string for the report kind from the menu row: Vbrowse1 when
        /// M_LAN is V, Ebrowse1 otherwise, split on '|'. Kind 1 takes the first segment and every
        /// other kind the second, so "A|B" gives A for 1 and B for 2 or 0.
        /// </summary>
        private static string GetTableShow(int sttStrbrowse)
        {
            string strbrw = string.Empty;

            string[] strbrowse = null;

            switch (M_LAN)
            {
                case "V":
                    strbrowse = CommandInfo["Vbrowse1"].ToString().Split('|');
                    break;
                default:
                    strbrowse = CommandInfo["Ebrowse1"].ToString().Split('|');
                    break;
            }
            if (sttStrbrowse == 1)
                strbrw = strbrowse[0];
            else
                strbrw = strbrowse[1];

            return strbrw;
        }
        /// <summary>
        /// Reloads with the stored filter string and the kind read from the filter form's
        /// txtkieukq. int.Parse throws on text that is not a whole number, before CallReport's try
        /// is reached.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            CallReport(false, advance, int.Parse(_frmLoc.txtkieukq.Text.Trim()));
        }
        /// <summary>
        /// Shows the same filter form again instead of opening a new one, and makes closing it only
        /// hide it, so the instance stays usable for the next filter.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Cancelling Closing keeps the window alive; it is hidden instead.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Closes the browse form, and outside ZalnoVel also shuts down the application.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (oBrowse.frmBrw as System.Windows.Window).Close();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
        /// <summary>
        /// Returns the parsed value of the text, or 0 when value is null or the text does not
        /// parse; an empty string also gives 0 because TryParse fails on it.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}
