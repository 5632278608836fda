/*
 * Lets the user pick a filter, runs a stored procedure, and shows its result in a browse grid. The
 * first result table has several encrypted byte columns, which are decrypted into text columns
 * before display. The second result table supplies the values for the summary rows under the grid.
 * When the browse window loads, a panel is added under the grid, and it shows the question and
 * option texts of whichever row is active. Static fields carry the command info, the result
 * DataSet, the filter form and the browse form between Run, CallReport and the key handlers.
 * Ctrl+R refreshes the open browse in place, and Ctrl+L brings the filter form back while the
 * browse stays open.
 */
namespace Smtrcnghct
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows;
    using Infragistics.Windows.DataPresenter;
    using DalnoLio;
    using SmErrorLib;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using SmReport4;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.IO;

    public class StartUp : StartupBase
    {
        /// <summary>
        /// Set in Run from the menu's bar column for language V and bar2 otherwise, passed through
        /// SysFunc.Cat_Dau; used as the title of both the filter form and the browse.
        /// </summary>
        public static string Title = "";
        /// <summary>
        /// Replaced by a fresh SqlCommand on every CallReport, so no parameters carry over from an
        /// earlier run.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Holds "table1" (grid rows) and "table2" (one summary row) after each CallReport; it is
        /// cleared and refilled on every call.
        /// </summary>
        public static DataSet dsSmtrcnghct = new DataSet();
        public static string sqlTableView = "v_dmku";
        /// <summary>
        /// Starts at -1; oBrowseF5 reads the _nt cells only when this equals 1, and Print passes it
        /// to ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        public static DateTime Ngay_ct1 = new DateTime();
        public static DateTime Ngay_ct2 = new DateTime();
        /// <summary>
        /// The filter string from the last CallReport, reused by Ctrl+R and by the oBrowseF5
        /// drill-down.
        /// </summary>
        public static string advance = string.Empty;
        /// <summary>
        /// The browse layout string that GetTableShow picked for the current kieu; it drives the
        /// grid's field layout.
        /// </summary>
        private static string strBrowse = string.Empty;
        public static string M_User_name = string.Empty;
        public static string M_IP_TIEN;
        public static string tk = string.Empty, tentk = string.Empty;
        public static string M_IP_TIEN_NT;
        public static string M_MA_NT0;
        /// <summary>
        /// Created once on the first load; later refreshes rebuild its field layout and rebind its
        /// data in place.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Built in Run with StartDate and EndDate columns and no rows.
        /// </summary>
        public static DataTable dtInfo;
        public static DataRow CommandInfo;
        public static DateTime ngayKy1;
        public static int mMauBC;


        /// <summary>
        /// A new detail browse is created for each drill-down in oBrowseF5.
        /// </summary>
        private FormBrowse detailF5;
        /// <summary>
        /// Reads the menu's command info and the user name, builds a one-row "Filter" table as the
        /// filter form's DataContext, and shows that form modally. If CommandInfo is null, no form
        /// is shown and the method simply returns. Any exception goes to ErrorLog.CatchMessage.
        /// </summary>
        public override void Run()
        {
            Namespace = "Smtrcnghct";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                // Assumes UserInfo has at least one row; an empty table throws here, and the catch
                // below handles it.
                M_User_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                if (CommandInfo != null)
                {
                    Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    loccontext = new DataTable("Filter");
                    loccontext.Columns.Add("ma_phan_he", typeof(string));
                    loccontext.Columns.Add("ten_phan_he", typeof(string));
                    loccontext.Columns.Add("ten_phan_he2", typeof(string));
                    loccontext.Columns.Add("ma_menu", typeof(string));
                    loccontext.Columns.Add("ten_menu", typeof(string));
                    loccontext.Columns.Add("ten_menu2", typeof(string));
                    loccontext.Columns.Add("ma_bac", typeof(string));
                    loccontext.Columns.Add("ten_bac", typeof(string));
                    loccontext.Columns.Add("ten_bac2", typeof(string));
                    loccontext.Columns.Add("ma_nsd", typeof(string));
                    loccontext.Columns.Add("kieu", typeof(int));
                    // Values go in column order: nine empty strings, then the user name for ma_nsd
                    // and 1 for kieu.
                    loccontext.Rows.Add("", "", "", "", "","","","","", M_User_name, 1);

                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    // The filter form is handed this instance as Xuly.
                    _frmLoc.Xuly = this;
                    _frmLoc.DataContext = loccontext;

                    Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;

                    // Blocks until the filter form closes. Unless it reports isok, the whole
                    // application is shut down.
                    _frmLoc.ShowDialog();
                    if (!_frmLoc.isok)
                    {
                        // The return stops Run here after the shutdown request, so nothing else
                        // executes.
                        Application.Current.Shutdown();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Fills each row's text columns by decrypting its byte columns, using that row's para1 as
        /// key and para2 as IV. ten_cau_hoi and ten_cau_hoi2 are filled only when their encrypted
        /// source columns exist. pa1 to pa4 are always filled, so kpa1 to kpa4, para1 and para2
        /// must be present and hold byte arrays. A DBNull value fails the byte[] cast, and an empty
        /// array makes DecryptStringFromBytes throw.
        /// </summary>
        public static void DecryptData(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows) {
                if (dt.Columns.Contains("kten_cau_hoi"))
                    dr["ten_cau_hoi"] = DecryptStringFromBytes((byte[])dr["kten_cau_hoi"], (byte[])dr["para1"], (byte[])dr["para2"]);
                if (dt.Columns.Contains("kten_cau_hoi2"))
                    dr["ten_cau_hoi2"] = DecryptStringFromBytes((byte[])dr["kten_cau_hoi2"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["pa1"] = DecryptStringFromBytes((byte[])dr["kpa1"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["pa2"] = DecryptStringFromBytes((byte[])dr["kpa2"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["pa3"] = DecryptStringFromBytes((byte[])dr["kpa3"], (byte[])dr["para1"], (byte[])dr["para2"]);
                dr["pa4"] = DecryptStringFromBytes((byte[])dr["kpa4"], (byte[])dr["para1"], (byte[])dr["para2"]);
            }
            // AcceptChanges marks every row Unchanged, so the filled-in text does not count as a
            // user edit.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Runs a Rijndael decryptor with the given key and IV, which by default uses CBC mode,
        /// PKCS7 padding and a 16-byte block, so the IV must be 16 bytes. The key must be 16, 24 or
        /// 32 bytes, otherwise setting it throws. StreamReader decodes the bytes as UTF-8 unless a
        /// byte-order mark says otherwise. The text is then trimmed.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // A null array and an empty array both throw ArgumentNullException, named after the
            // parameter.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            string plaintext = null;
            // Create an RijndaelManaged object with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption. 
                using (MemoryStream msEncrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            // Trim drops the whitespace around the decrypted text; ReadToEnd returns an empty
            // string rather than null when there is nothing to read.
            return plaintext.Trim();
        }

        /// <summary>
        /// Executes the procedure named in strstore with the filter and kieu. The call is expected
        /// to return two tables: rows for the grid and a single summary row. When isFirstLoad is
        /// true it creates the browse form and shows it modally. When false it rebuilds the
        /// existing oBrowse, so a first-load call must already have run.
        /// </summary>
        public void CallReport(bool isFirstLoad, string _advance, int kieu)
        {
            strstore = "GetKqCheck";
            // For kieu 1 this takes the first '|' segment of the browse string; any other kieu
            // takes the second.
            strBrowse = GetTableShow(kieu);
            advance = _advance;
            try
            {
                cmd = new SqlCommand();
                // T-SQL EXEC accepts a variable holding a procedure name, so the name is passed as
                // @store and resolved by the server when the command runs.
                cmd.CommandText = "EXEC @store @advance, @kieu";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                cmd.Parameters.Add("@kieu", SqlDbType.Int).Value = kieu;

                if (isFirstLoad)
                {
                    // The tables must be cleared first, because adding a second table named
                    // "table1" to the same DataSet would throw DuplicateNameException.
                    dsSmtrcnghct.Tables.Clear(); 
                    DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                    // These six string columns are the targets that DecryptData writes into; they
                    // do not come from the query.
                    ds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa1", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa2", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa3", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa4", typeof(string)));

                    DecryptData(ds.Tables[0]);
                    DataTable table1 = ds.Tables[0];
                    table1.TableName = "table1";
                    // A DataTable can belong to only one DataSet, so it is removed before being
                    // added here. After the removal the second result table moves to index 0,
                    // which is why the next step reads Tables[0] again.
                    ds.Tables.Remove(table1);
                    dsSmtrcnghct.Tables.Add(table1);

                    DataTable table2 = ds.Tables[0];
                    table2.TableName = "table2";
                    ds.Tables.Remove(table2);
                    dsSmtrcnghct.Tables.Add(table2);

                    if ((null != dsSmtrcnghct) && (dsSmtrcnghct.Tables.Count > 0))
                    {
                        // The grid binds to the default view of table1.
                        oBrowse = new FormBrowse(dsSmtrcnghct.Tables["table1"].DefaultView, strBrowse);

                        // The Ctrl+R and Ctrl+L handlers are wired only here, on the first load.
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(this.oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.SetRowColorByTag("ftag", "1");
                    }
                }
                else
                {
                    // The refresh path repeats the same fetch, decrypt and move steps as the first
                    // load, but keeps the existing oBrowse.
                    dsSmtrcnghct.Tables.Clear();
                    DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                    ds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("ten_cau_hoi2", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa1", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa2", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa3", typeof(string)));
                    ds.Tables[0].Columns.Add(new DataColumn("pa4", typeof(string)));

                    DecryptData(ds.Tables[0]);
                    DataTable table1 = ds.Tables[0];
                    table1.TableName = "table1";
                    ds.Tables.Remove(table1);
                    dsSmtrcnghct.Tables.Add(table1);

                    DataTable table2 = ds.Tables[0];
                    table2.TableName = "table2";
                    ds.Tables.Remove(table2);
                    dsSmtrcnghct.Tables.Add(table2);


                    (oBrowse.DataGrid as BasicGridView).FieldLayouts.Clear();

                    // The layout is rebuilt from the current strBrowse and the new table, so the
                    // columns follow the kieu just chosen. Without this step the grid would keep
                    // the old column set.
                    FieldLayout fieldLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, strBrowse, dsSmtrcnghct.Tables[0]);
                    (oBrowse.DataGrid as BasicGridView).FieldLayouts.Add(fieldLayout);
                    SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, strBrowse);

                    (oBrowse.DataGrid as BasicGridView).DataSource = dsSmtrcnghct.Tables[0].DefaultView;
                }
                // From here on, both paths make the grid read-only, set the title and clear the
                // first layout's summary definitions before the value summary rows are added.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = Title;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

                // dung, sai and bo_qua are also locked field by field, in addition to the
                // grid-wide AllowEdit setting.
                List<string> listField = new List<string>() { "dung", "sai", "bo_qua" };
                foreach (Field field in (oBrowse.DataGrid as BasicGridView).FieldLayouts[0].Fields)
                {
                    if (listField.Any(x => x == field.Name))
                    {
                        field.Settings.AllowEdit = false;
                    }
                }
                

                // For kieu 1 there are two summary rows. One shows totals under tong, dung, sai,
                // bo_qua and thoi_gian. The other shows the tl_ rates, with tong fixed at "100".
                // Any other kieu gets a single row across ten columns. Empty or DBNull values fall
                // back to "0", or to "00:00:00" for times. If the second table has no rows,
                // Rows[0] throws and the catch below handles it.
                if (kieu == 1)
                {
                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "thoi_gian" }, new string[] { M_LAN == "V" ? "Cộng:" : "Total:",
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tong"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tong"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["dung"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["dung"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["sai"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["sai"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["bo_qua"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["bo_qua"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tt"].ToString()) ? "00:00:00" : dsSmtrcnghct.Tables[1].Rows[0]["tt"].ToString(),});

                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "thoi_gian" }, new string[] { M_LAN == "V" ? "Tỷ lệ:" : "Rate:", "100",
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_dung"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_dung"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_sai"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_sai"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_bo_qua"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_bo_qua"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tt_tb"].ToString()) ? "00:00:00" : dsSmtrcnghct.Tables[1].Rows[0]["tt_tb"].ToString(),});
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "ma_bac", "tong", "dung", "sai", "bo_qua", "tt", "tl_dung", "tl_sai", "tl_bo_qua", "tt_tb" }, new string[] { M_LAN == "V" ? "Cộng:" : "Total:",
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tong"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tong"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["dung"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["dung"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["sai"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["sai"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["bo_qua"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["bo_qua"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tt"].ToString()) ? "00:00:00" : dsSmtrcnghct.Tables[1].Rows[0]["tt"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_dung"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_dung"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_sai"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_sai"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tl_bo_qua"].ToString()) ? "0" : dsSmtrcnghct.Tables[1].Rows[0]["tl_bo_qua"].ToString(),
                        string.IsNullOrEmpty(dsSmtrcnghct.Tables[1].Rows[0]["tt_tb"].ToString()) ? "00:00:00" : dsSmtrcnghct.Tables[1].Rows[0]["tt_tb"].ToString(),});
                }

                // Loaded builds the panel under the grid, and RecordActivated fills that panel for
                // the active row.
                oBrowse.FormBrowse_Loaded += OBrowse_FormBrowse_Loaded;
                oBrowse.frmBrw.oBrowse.RecordActivated += GrdBrowse_RecordActivated;
                // Runs at Background priority, after pending layout work. Setting ActiveRecord to
                // null and then to the first record makes RecordActivated fire even when that
                // record was already active, so the panel gets filled for row 0.
                _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = null;
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);


                if (isFirstLoad)
                {
                    // ShowDialog blocks until the browse closes. browseClosed is then set so the
                    // filter form's Closing handler lets the Close below go through.
                    oBrowse.frmBrw.LanguageID = "Smtrcnghct_1"; 

                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Moves the grid into a new two-row Grid: the grid sits in a star row, and a group box
        /// with a fixed 200-pixel row sits below it. The new Grid takes the old grid's index, row
        /// and column in the parent. If the parent is not a Panel, nothing changes.
        /// GrdBrowse_RecordActivated finds its controls by position in this tree, so the child
        /// order built here must stay as it is.
        /// </summary>
        private void OBrowse_FormBrowse_Loaded(object sender, EventArgs e)
        {
            var _xamgrid = oBrowse.frmBrw.oBrowse;
            var _parent = VisualTreeHelper.GetParent(_xamgrid) as System.Windows.Controls.Panel;
            if (_parent == null) return;
            int _index = _parent.Children.IndexOf(_xamgrid);
            int _row = Grid.GetRow(_xamgrid);
            int _column = Grid.GetColumn(_xamgrid);
            // A WPF element can have only one parent, so the grid must be removed from its old
            // parent before it is added to _grid.
            _parent.Children.Remove(_xamgrid);
            var _grid = new System.Windows.Controls.Grid();
            _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(200) });
            _grid.Children.Add(_xamgrid);
            Grid.SetRow(_xamgrid, 0);

            var groupboxreult = new System.Windows.Controls.GroupBox();
            groupboxreult.Header = M_LAN.Equals("V") ? "Câu hỏi và đáp án đã chọn" : "Selected questions and answers";
            groupboxreult.Margin = new Thickness(12, 0, 12, 12);
            groupboxreult.BorderThickness = new Thickness(1);
            groupboxreult.BorderBrush = new SolidColorBrush(Color.FromRgb(0,0,0));
            groupboxreult.SetValue(Grid.RowProperty, 1);
            // Row 0 holds the question text, rows 1 to 4 each hold one option, and the last row
            // takes the remaining space.
            var grdnoindung = new GridLayout();
            grdnoindung.Name = "grdnoindung";
            grdnoindung.RowCount = 6;
            grdnoindung.RowHeights = "25,25,25,25,25,*";
            grdnoindung.Margin = new Thickness(30,0,0,0);
            groupboxreult.Content = grdnoindung;

            var txtquestion = new TextBlock()
            {
                TextWrapping = System.Windows.TextWrapping.Wrap,
            };
            grdnoindung.Children.Add(txtquestion);


            // Each option row has a 25-pixel column for its check box, with the text in the
            // remaining space.
            var grdpa1 = new GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            grdpa1.SetValue(Grid.RowProperty, 1);
            grdnoindung.Children.Add(grdpa1);
            // The check boxes are disabled, so they only display the stored state and cannot be
            // toggled.
            var chkda1 = new System.Windows.Controls.CheckBox() { IsChecked = true, HorizontalAlignment = HorizontalAlignment.Right, IsEnabled = false };
            grdpa1.Children.Add(chkda1);
            var txtpa1 = new TextBlock()
            {
                Margin = new Thickness(12, 0,0,0),
            };
            txtpa1.SetValue(Grid.ColumnProperty, 1);
            txtpa1.TextWrapping = System.Windows.TextWrapping.Wrap;
            grdpa1.Children.Add(txtpa1);


            var grdpa2 = new GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            grdpa2.SetValue(Grid.RowProperty, 2);
            grdnoindung.Children.Add(grdpa2);
            var chkda2 = new System.Windows.Controls.CheckBox() { IsChecked = true, IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Right };
            grdpa2.Children.Add(chkda2);
            var txtpa2 = new TextBlock()
            {
                Margin = new Thickness(12, 0, 0, 0),
            };
            txtpa2.SetValue(Grid.ColumnProperty, 1);
            txtpa2.TextWrapping = System.Windows.TextWrapping.Wrap;
            grdpa2.Children.Add(txtpa2);

            var grdpa3 = new GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            grdpa3.SetValue(Grid.RowProperty, 3);
            grdnoindung.Children.Add(grdpa3);
            var chkda3 = new System.Windows.Controls.CheckBox() { IsChecked = true, IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Right};
            grdpa3.Children.Add(chkda3);
            var txtpa3 = new TextBlock()
            {
                Margin = new Thickness(12, 0, 0, 0),
            };
            txtpa3.SetValue(Grid.ColumnProperty, 1);
            txtpa3.TextWrapping = System.Windows.TextWrapping.Wrap;
            grdpa3.Children.Add(txtpa3);

            var grdpa4 = new GridLayout { ColumnCount = 2, ColumnWidths = "25, *" };
            grdpa4.SetValue(Grid.RowProperty, 4);
            grdnoindung.Children.Add(grdpa4);
            var chkda4 = new System.Windows.Controls.CheckBox() { IsChecked = true, IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Right };
            grdpa4.Children.Add(chkda4);
            var txtpa4 = new TextBlock()
            {
                Margin = new Thickness(12, 0, 0, 0),
                Text =""
            };
            txtpa4.SetValue(Grid.ColumnProperty, 1);
            txtpa4.TextWrapping = System.Windows.TextWrapping.Wrap;
            grdpa4.Children.Add(txtpa4);

            // Every option stays collapsed until RecordActivated finds text for it.
            chkda1.Visibility = System.Windows.Visibility.Collapsed;
            txtpa1.Visibility = System.Windows.Visibility.Collapsed;
            chkda2.Visibility = System.Windows.Visibility.Collapsed;
            txtpa2.Visibility = System.Windows.Visibility.Collapsed;
            chkda3.Visibility = System.Windows.Visibility.Collapsed;
            txtpa3.Visibility = System.Windows.Visibility.Collapsed;
            chkda4.Visibility = System.Windows.Visibility.Collapsed;
            txtpa4.Visibility = System.Windows.Visibility.Collapsed;

            _grid.Children.Add(groupboxreult);
            Grid.SetRow(groupboxreult, 1);

            //añadir grip a tabla
            Grid.SetRow(_grid, _row);
            // The new Grid takes over the grid's cell and its index among siblings, so the
            // surrounding layout keeps its order.
            Grid.SetColumn(_grid, _column);
            _parent.Children.Insert(_index, _grid);

        }

        /// <summary>
        /// bool.TryParse accepts only "True" or "False", in any case and with surrounding
        /// whitespace. Any other text, such as "1" or the empty string from DBNull, gives false.
        /// </summary>
        private bool GetDapAn(object da)
        {
            var kq = false;
            bool.TryParse(da.ToString(), out kq);
            return kq;
        }
        /// <summary>
        /// Acts only on data records with an index of 0 or more, so summary and other non-data
        /// records leave the panel unchanged. If the panel built in Loaded is not found, the
        /// positional casts throw and the catch logs the error.
        /// </summary>
        private void GrdBrowse_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            try
            {
                BasicGridView _grid = sender as BasicGridView;
                if (_grid.ActiveRecord != null && _grid.ActiveRecord.Index >= 0 && _grid.ActiveRecord.RecordType == RecordType.DataRecord)
                {
                    // Children[1] is the group box added in Loaded, and its content's children are
                    // the question TextBlock followed by four option layouts, each with a CheckBox
                    // at 0 and a TextBlock at 1.
                    var _grid1 = DalnoLio.Form.FindParent<Grid>(_grid);
                    GridLayout _tb = (_grid1.Children[1] as GroupBox).Content as GridLayout;
                    DataRowView _dr = (_grid.ActiveRecord as DataRecord).DataItem as DataRowView;

                    //câu hởi
                    var _questiontxt = _tb.Children[0] as TextBlock;
                    _questiontxt.Text = _dr["ten_cau_hoi"].ToString().Trim();

                    var _radpa1 = (_tb.Children[1] as GridLayout).Children[0] as System.Windows.Controls.CheckBox;
                    var _txtpa1 = (_tb.Children[1] as GridLayout).Children[1] as TextBlock;

                    var _radpa2 = (_tb.Children[2] as GridLayout).Children[0] as System.Windows.Controls.CheckBox;
                    var _txtpa2 = (_tb.Children[2] as GridLayout).Children[1] as TextBlock;

                    var _radpa3 = (_tb.Children[3] as GridLayout).Children[0] as System.Windows.Controls.CheckBox;
                    var _txtpa3 = (_tb.Children[3] as GridLayout).Children[1] as TextBlock;

                    var _radpa4 = (_tb.Children[4] as GridLayout).Children[0] as System.Windows.Controls.CheckBox;
                    var _txtpa4 = (_tb.Children[4] as GridLayout).Children[1] as TextBlock;

                    //đẩy QUESTION và tạo size cho label
                    _questiontxt.Measure(new Size(_questiontxt.ActualWidth, 200));
                    // Measures the text at the current width with a 200-pixel cap on height, then
                    // sets the row height to 10 plus the desired height. For example, a desired
                    // height of 32 gives a 42-pixel row.
                    _tb.RowDefinitions[0].Height = new GridLength(10 + _questiontxt.DesiredSize.Height);

                    // An option is shown only when its decrypted text is non-empty after trimming.
                    // The check box state comes from the matching xpa column.
                    if (!string.IsNullOrEmpty(_dr["pa1"].ToString().Trim()))
                    {
                        _radpa1.IsChecked = !string.IsNullOrEmpty(_dr["pa1"].ToString().Trim()) && GetDapAn(_dr["xpa1"]);
                        _txtpa1.Text = _dr["pa1"].ToString().Trim();
                        _tb.RowDefinitions[1].Height = new GridLength(25);

                        _radpa1.Visibility = System.Windows.Visibility.Visible;
                        _txtpa1.Visibility = System.Windows.Visibility.Visible;

                        _txtpa1.Measure(new Size(_txtpa1.ActualWidth, 200));
                        _tb.RowDefinitions[1].Height = new GridLength(10 + _txtpa1.DesiredSize.Height);
                    }
                    else
                    {
                        // An empty option is collapsed and its row set to height 0, so no blank
                        // gap is left.
                        _radpa1.Visibility = System.Windows.Visibility.Collapsed;
                        _txtpa1.Visibility = System.Windows.Visibility.Collapsed;
                        _tb.RowDefinitions[1].Height = new GridLength(0);
                    }

                    if (!string.IsNullOrEmpty(_dr["pa2"].ToString().Trim()))
                    {
                        _radpa2.IsChecked = !string.IsNullOrEmpty(_dr["pa2"].ToString().Trim()) && GetDapAn(_dr["xpa2"]); ;
                        _txtpa2.Text = _dr["pa2"].ToString().Trim();
                        _tb.RowDefinitions[2].Height = new GridLength(25);


                        _radpa2.Visibility = System.Windows.Visibility.Visible;
                        _txtpa2.Visibility = System.Windows.Visibility.Visible;

                        _txtpa2.Measure(new Size(_txtpa2.ActualWidth, 200));
                        _tb.RowDefinitions[2].Height = new GridLength(10 + _txtpa2.DesiredSize.Height);
                    }
                    else
                    {
                        _radpa2.Visibility = System.Windows.Visibility.Collapsed;
                        _txtpa2.Visibility = System.Windows.Visibility.Collapsed;
                        _tb.RowDefinitions[2].Height = new GridLength(0);
                    }

                    if (!string.IsNullOrEmpty(_dr["pa3"].ToString().Trim()))
                    {
                        _radpa3.IsChecked = !string.IsNullOrEmpty(_dr["pa3"].ToString().Trim()) && GetDapAn(_dr["xpa3"]);
                        _txtpa3.Text = _dr["pa3"].ToString().Trim();
                        _tb.RowDefinitions[3].Height = new GridLength(25);

                        _radpa3.Visibility = System.Windows.Visibility.Visible;
                        _txtpa3.Visibility = System.Windows.Visibility.Visible;

                        _txtpa3.Measure(new Size(_txtpa3.ActualWidth, 200));
                        _tb.RowDefinitions[3].Height = new GridLength(10 + _txtpa3.DesiredSize.Height);
                    }
                    else
                    {
                        _radpa3.Visibility = System.Windows.Visibility.Collapsed;
                        _txtpa3.Visibility = System.Windows.Visibility.Collapsed;
                        _tb.RowDefinitions[3].Height = new GridLength(0);
                    }


                    if (!string.IsNullOrEmpty(_dr["pa4"].ToString().Trim()))
                    {
                        _radpa4.IsChecked = !string.IsNullOrEmpty(_dr["pa4"].ToString().Trim()) && GetDapAn(_dr["xpa4"]);
                        _txtpa4.Text = _dr["pa4"].ToString().Trim();
                        _tb.RowDefinitions[4].Height = new GridLength(25);

                        _radpa4.Visibility = System.Windows.Visibility.Visible;
                        _txtpa4.Visibility = System.Windows.Visibility.Visible;

                        _txtpa4.Measure(new Size(_txtpa4.ActualWidth, 200));
                        _tb.RowDefinitions[4].Height = new GridLength(10 + _txtpa4.DesiredSize.Height);
                    }
                    else
                    {
                        _radpa4.Visibility = System.Windows.Visibility.Collapsed;
                        _txtpa4.Visibility = System.Windows.Visibility.Collapsed;
                        _tb.RowDefinitions[4].Height = new GridLength(0);
                    }


                }


            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Drills down only from a data record whose ngay_ct cell is not empty.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            if (!string.IsNullOrEmpty(oBrowse.ActiveRecord.Cells["ngay_ct"].Value.ToString()))
                oBrowseF5();
        }

        private void oBrowseF5()
        {
            string _tk = "", _ma_ku = "", _yymmdd = "";
            DateTime _ngay_ct = new DateTime();
            decimal _tdu_dau = 0, _tdu_cuoi = 0, _tps_co = 0, _tps_no = 0, _tdu_dau_nt = 0, _tdu_cuoi_nt = 0, _tps_co_nt = 0, _tps_no_nt = 0, _tdu_dau_no = 0, _tdu_cuoi_no = 0, _tdu_dau_no_nt = 0, _tdu_cuoi_no_nt = 0;
            // int.Parse runs before the try block, so non-numeric text in txtkieukq throws out of
            // this method.
            var kieu = int.Parse(_frmLoc.txtkieukq.Text.Trim());
            strBrowse = GetTableShow(kieu);

            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            if (!string.IsNullOrEmpty(oBrowse.ActiveRecord.Cells["ngay_ct"].Value.ToString()))
            {
                // The date is sent to the procedure as eight yyyyMMdd digits, and the title shows
                // it as dd-MM-yyyy.
                _yymmdd = ((DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value).ToString("yyyyMMdd");
                _ngay_ct = (DateTime)oBrowse.ActiveRecord.Cells["ngay_ct"].Value;
                _ma_ku = oBrowse.ActiveRecord.Cells["ma_ku"].Value.ToString().Trim();
                _tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();

                // Only magnitudes are kept; for example, a du_dau of -1500 becomes 1500.
                // DecimalTryCast turns null, empty or unparsable cells into 0.
                _tdu_dau = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau"].Value));
                _tdu_cuoi = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi"].Value));
                _tps_co = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co"].Value));
                _tps_no = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no"].Value));

                // Unless KindStyleReport is 1, the _nt values stay 0 in the summary rows.
                if (KindStyleReport == 1)
                {
                    _tdu_dau_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value));
                    _tdu_cuoi_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value));
                    _tps_co_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value));
                    _tps_no_nt = Math.Abs(DecimalTryCast(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value));
                }
            }

            try
            {
                // The detail procedure is the second '|' segment of store_proc. If there is no
                // '|', indexing [1] throws and the catch below handles it.
                var _store_detail = CommandInfo["store_proc"].ToString().Split('|')[1];
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Exec @store_detail @tk,@maku, @ngayct, @advance";
                cmd.Parameters.Add("@store_detail", SqlDbType.VarChar).Value = _store_detail;
                cmd.Parameters.Add("@tk", SqlDbType.NVarChar).Value = _tk;
                cmd.Parameters.Add("@maku", SqlDbType.NVarChar).Value = _ma_ku;
                cmd.Parameters.Add("@ngayct", SqlDbType.Char).Value = _yymmdd;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                if (null != ds && ds.Tables.Count > 0)
                {
                    // The detail browse uses the strBrowse chosen for the current kieu.
                    detailF5 = new LorlaNor.SM.FormBrowse.FormBrowse(ds.Tables[0].DefaultView, strBrowse);
                    detailF5.frmBrw.EscToClose = true;
                    detailF5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    string _titleVn = "Tong ps theo tk doi ung ngay: {0}";
                    string _titleEn = "Total arising amount ref .account: {0}";
                    detailF5.frmBrw.Title = string.Format(M_LAN.Equals("V") ? _titleVn : _titleEn, _ngay_ct.ToString("dd-MM-yyyy"));

                    // Adds three summary rows: opening, arising and closing. Each is formatted
                    // with M_IP_TIEN_NT for the _nt columns and M_IP_TIEN for the others, and
                    // labelled in the column that matches the language.
                    detailF5.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" }, new string[] { M_LAN.Equals("V") ? "Số dư có đầu ngày:" : "Opening credit balance:", _tdu_dau_no_nt.ToString(M_IP_TIEN_NT), _tdu_dau_nt.ToString(M_IP_TIEN_NT), _tdu_dau_no.ToString(M_IP_TIEN), _tdu_dau.ToString(M_IP_TIEN) });

                    detailF5.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" }, new string[] { M_LAN.Equals("V") ? "Tổng ps trong ngày:" : "Total arising:", _tps_no_nt.ToString(M_IP_TIEN_NT), _tps_co_nt.ToString(M_IP_TIEN_NT), _tps_no.ToString(M_IP_TIEN), _tps_co.ToString(M_IP_TIEN) });

                    detailF5.AddValueSummary(new string[] { M_LAN.Equals("V") ? "ten_tk_du" : "ten_tk_du2", "ps_no_nt", "ps_co_nt", "ps_no", "ps_co" }, new string[] { M_LAN.Equals("V") ? "Số dư có cuối ngày:" : "Closing credit balance:", _tdu_cuoi_no_nt.ToString(M_IP_TIEN_NT), _tdu_cuoi_nt.ToString(M_IP_TIEN_NT), _tdu_cuoi_no.ToString(M_IP_TIEN), _tdu_cuoi.ToString(M_IP_TIEN) });

                    detailF5.frmBrw.LanguageID = "Smtrcnghct_2";
                    detailF5.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The filter form, shared by Run, CallReport and the key handlers; it stays alive, hidden,
        /// while the browse is open.
        /// </summary>
        private static FormLoc _frmLoc;
        /// <summary>
        /// Stays false until the browse dialog returns; while false, the Closing handler turns a
        /// close into a hide.
        /// </summary>
        private static bool browseClosed;


        /// <summary>
        /// Returns 0 for null, for empty text and for text that does not parse, since TryParse sets
        /// the out value to 0 on failure. Parsing uses the current culture; for example, "12.5"
        /// gives 12.5 where '.' is the decimal separator.
        /// </summary>
        public static decimal DecimalTryCast(object value)
        {
            if (value == null)
                return 0;
            if (string.IsNullOrEmpty(value.ToString()))
                return 0;
            decimal _d;
            decimal.TryParse(value.ToString(), out _d);
            return _d;
        }

        /// <summary>
        /// Splits Vbrowse1 for language V, or Ebrowse1 otherwise, on '|'. A value of 1 returns the
        /// first segment, and any other value returns the second, which throws if the string has no
        /// '|'.
        /// </summary>
        private static string GetTableShow(int sttStrbrowse)
        {
            string _Browse = string.Empty;
            string[] _arrayStringBrowse = null;
            switch (M_LAN)
            {
                case "V":
                    _arrayStringBrowse = CommandInfo["Vbrowse1"].ToString().Split('|');
                    break;
                default:
                    _arrayStringBrowse = CommandInfo["Ebrowse1"].ToString().Split('|');
                    break;
            }
            if (sttStrbrowse == 1) _Browse = _arrayStringBrowse[0];
            else _Browse = _arrayStringBrowse[1];
            return _Browse;
        }

        /// <summary>
        /// The one-row filter table bound to the filter form in Run.
        /// </summary>
        private static DataTable loccontext;
        /// <summary>
        /// Set to "GetKqCheck" at the start of every CallReport.
        /// </summary>
        private static string strstore;

        /// <summary>
        /// Re-runs the query with the stored filter and the kieu from the form's txtkieukq,
        /// refreshing the open browse instead of opening a new one.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            CallReport(false, advance, int.Parse(_frmLoc.txtkieukq.Text.Trim()));
        }

        /// <summary>
        /// Shows the filter form again while the browse dialog is still open, and registers a
        /// Closing handler on it.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {

            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing the filter form is cancelled and the form is
            // hidden, so the form and its field values stay available. Once browseClosed is true,
            // the Close in CallReport goes through.
            _frmLoc.Closing += ((ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });

        }


        /// <summary>
        /// Closing the browse ends the application unless it runs inside the ZalnoVel host, which
        /// keeps running.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // String.Equals compares ordinally and is case-sensitive, so only that exact process
            // name skips the shutdown.
            var _procName = Process.GetCurrentProcess();
            if (!_procName.ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// F7 goes straight to Print.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // Copy duplicates both the schema and the data, so the row filter set below does not
            // touch the views the grid is bound to.
            DataSet _dsPrint = dsSmtrcnghct.Copy();
            _dsPrint.Tables["tbDetail"].DefaultView.RowFilter = "ftag = '2'";
            // The report file comes from the menu's rep_file column, and KindStyleReport is passed
            // along with it.
            ReportManager rpManager = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
            rpManager.Preview(_dsPrint);
        }


        /// <summary>
        /// null gives 0. Otherwise TryParse leaves 0 on failure, so empty or unparsable text also
        /// gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal d = 0;
            if (value != null)
            {
                decimal.TryParse(value.ToString(), out d);
            }
            return d;
        }

    }
}
