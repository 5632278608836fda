/*
 * Runs a tax-report screen: it reads command settings and company options, shows a filter form,
 * runs a stored procedure for the chosen periods and shows the result in an editable grid that can
 * be refreshed, printed and edited. Show drives the whole flow. The filter form is bound to the
 * one-row dtFilter table, and GenSql turns that row and the filter's properties into cmdQuery and
 * a one-row dtInfo header table. Later refreshes re-run that same cmdQuery. Edits to numeric cells
 * are written straight to the database and followed by a refresh when the value changed, and key
 * handlers move between cells and tick rows through the "tag" column. Most state is static and
 * shared between these handlers, so GenSql has to run before any refresh or print.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.IO;

namespace GlqtttnTT80
{
    /// <summary>
    /// Hosts the browse grid and is handed to the filter form through its XuLy property, so the
    /// form holds a reference back to this object.
    /// </summary>
    public class StartUp  : StartupBase
    {
        #region Sua lai 06/10/2015
        /// <summary>
        /// Result of the last stored-procedure run. Its first table is the grid's source, and a
        /// refresh replaces it only when the new run returns data.
        /// </summary>
        private static DataSet dsGlthuetk1tt151;
        /// <summary>
        /// Command settings read for the menu id. Its columns (Vbrowse1, Bar, Bar2, store_proc,
        /// parameter, rep_file) drive the titles, grid columns, query and report.
        /// </summary>
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// One-row header table that is printed as the first table of the report. GenSql rebuilds
        /// it each time it runs.
        /// </summary>
        private static DataTable dtInfo;
        public static DataTable dtGlthuetk1tt151;
        /// <summary>
        /// Stored-procedure command built by GenSql and reused unchanged by every refresh.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Browse setting split on '|'. Element 0 is the field list used by the grid and by
        /// DataGrid_FieldLayoutInitialized.
        /// </summary>
        private static string[] sFieldArrays;
        #endregion

        #region Tham so truyen vao store
        /// <summary>
        /// Period and year bounds copied from the filter row. Nam2 and Ky2 also act as the keys of
        /// the rows that UpdateTax writes.
        /// </summary>
        public static int Nam1;
        public static int Ky1;
        public static int Nam2;
        public static int Ky2;
        #endregion

        #region Bien truyen vao chuong trink
        public static DateTime M_ngay_ct0;
        public static DateTime ngay_ct1;
        public static DateTime ngay_ct2;

        #endregion

        /// <summary>
        /// Reset to 0 before the columns are chosen, so the first browse setting is always the one
        /// used.
        /// </summary>
        private int nmau_bc = 0;
        private ILoc loc = null;
       
        public override void Run()
        {
            // Set before Show runs, because Show builds the grid's LanguageID from it.
            Namespace = "GlqtttnTT80";
            this.Show(StartUp.Menu_Id);
        }
        
        /// <summary>
        /// Holds a single row of ky1, nam1, ky2, nam2 and mau_bc that is bound to the filter form.
        /// Show recreates it.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        public static String Mau_bc = "";

        #region Them tham so
        public static bool IsDoanh_nghiep = false;
        public static bool IsPhu_thuoc = false;
        public static bool IsLien_ket = false;
        public static int nLanbosung=0;
        private string _ten_gd;
        private string _ten_ktt;
        /// <summary>
        /// Default address text. It is replaced by the registration table's sixth row whenever that
        /// table is returned.
        /// </summary>
        private static string M_DIA_CHI = "Liên hệ với Vendora để biết thêm chi tiết";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        /// <summary>
        /// Copied from the filter's So_lan in GenSql. The header's bosunglan column is filled from
        /// nLanbosung, not from this field.
        /// </summary>
        public static int Bo_sung = 0;
        public static String Gia_han = "";
        #endregion

        #region tham so truyen XML
        public static String M_VERSION_HTKK = "";
        public static String M_VER_HTKK_NEW = "";
        #endregion

        /// <summary>
        /// Taken from the system variable M_SETUP_VER55. A value of 1 makes Mau_bc carry an "FA_"
        /// prefix.
        /// </summary>
        public static int  M_SETUP_VER55 = 0;
        /// <summary>
        /// Runs the screen once: it reads settings, shows the filter modally, runs the query and
        /// opens the grid modally. If the filter is not confirmed or the query returns no tables,
        /// it returns without a grid, and outside the ZalnoVel host it also shuts down the
        /// application.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            #region Lay thong tin ngay ky
            // TemplateFields takes the second '|' segment of the current language's first browse
            // setting, so that setting must contain at least one '|'.
            if (M_LAN == "V")
                TemplateFields = drCommandInfo["Vbrowse1"].ToString().Split('|')[1];
            else
                TemplateFields = drCommandInfo["Ebrowse1"].ToString().Split('|')[1];
            // TryParse leaves M_SETUP_VER55 at 0 when the variable is not a whole number.
            int.TryParse(SysObj.GetSysVar("M_SETUP_VER55").ToString(), out M_SETUP_VER55);
            Mau_bc = drCommandInfo["parameter"].ToString().Trim();
            // Example: a parameter of "X" with the flag set to 1 gives "FA_X". The stored
            // procedure still receives the unprefixed value (see GenSql), while cell edits are
            // saved under this prefixed one.
            if (M_SETUP_VER55 == 1) Mau_bc = "FA_" + Mau_bc;

            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Row index 5 of the registration table holds the address, so the table must have at
            // least six rows whenever it is not null.
            DataTable dtRegInfo = SysObj.GetRegInfo();
            if (dtRegInfo != null)
                M_DIA_CHI = dtRegInfo.Rows[5]["content"].ToString(); // M_Dia_chi
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }

            M_VERSION_HTKK =(string) SysObj.GetOption("M_VERSION_HTKK");
            M_VER_HTKK_NEW = (string)SysObj.GetOption("M_VER_HTKK_NEW");
            #endregion

            //3. Bien loc
            #region bien loc
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            /*---Them thong tin ---------*/
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("M_DIA_CHI");
            dtInfo.Columns.Add("M_TINH_THANH");
            dtInfo.Columns.Add("M_QUAN_HUYEN");
            dtInfo.Columns.Add("M_PHONE");
            dtInfo.Columns.Add("M_FAX");
            dtInfo.Columns.Add("M_EMAIL");
            dtInfo.Columns.Add("Doanh_nghiep");
            dtInfo.Columns.Add("Phu_thuoc");//-------Phu thuoc tren hoa don
            dtInfo.Columns.Add("Lien_ket");
            dtInfo.Columns.Add("Ky_tinh_thue_tt");//--Ky tinh thue tieng Viet
            dtInfo.Columns.Add("Ky_tinh_thue_tt2");//---Ky tinh thue tieng Anh

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));

            // Both periods start at month 1 and are overwritten in the block below.
            int ky11 = 1, ky12 = 1;
            ngay_ct1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            ngay_ct2 = ngay_ct1;
            #endregion
            #region Lay thong tin ky mac dinh

            try
            {
                // tu_ky and den_ky are empty strings here, so both periods become the current
                // month and both dates become the first day of that month.
                object tu_ky = "";
                object den_ky = "";
                ky11 = string.IsNullOrEmpty(tu_ky.ToString()) ? DateTime.Now.Month : Convert.ToInt16(tu_ky);
                ky12 = string.IsNullOrEmpty(den_ky.ToString()) ? DateTime.Now.Month : Convert.ToInt16(den_ky);
                ngay_ct1 = new DateTime(DateTime.Now.Year, ky11, 1);
                ngay_ct2 = new DateTime(DateTime.Now.Year, ky12, 1);
            }
            catch (Exception ex)
            {
                // A failed conversion or an invalid month is only logged, and the defaults set
                // above are kept.
                Debug.WriteLine(ex.Message);
            }

            #endregion

            // Values follow the column order of dtFilter: ky1, nam1, ky2, nam2, mau_bc. Both years
            // are the current year and mau_bc starts at 1.
            dtFilter.Rows.Add(ky11, DateTime.Now.Year, ky12, DateTime.Now.Year,1);
            dtFilter.AcceptChanges();

            #region 4. Setup and store procedure

            // Picks the filter form by a case-insensitive prefix of Mau_bc. GLQTTTN1TT uses a form
            // built without the template, while GLQTTTN2TT and every other value pass Mau_bc in.
            // With the "FA_" prefix neither prefix matches, so the last form is used.
            if (Mau_bc.StartsWith("GLQTTTN1TT", StringComparison.OrdinalIgnoreCase))
                loc = new GlqtttnTT156PLLoc();
            else 
                if (Mau_bc.StartsWith("GLQTTTN2TT", StringComparison.OrdinalIgnoreCase))
                    loc = new GlqtttnTT156TTLoc(Mau_bc);
                else
                    loc = new GlqtttnTT156Loc(Mau_bc);

            (loc as FormFilter).DataContext = dtFilter;
            (loc as FormFilter).Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
            loc.XuLy = this;
            // The title is first set from Bar and is replaced by Bar2 when the language is not
            // "V".
            if (M_LAN != "V") (loc as FormFilter).Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());
            (loc as Form).ShowDialog(); 
            #endregion

            // IsOk is read after the modal filter has closed. False means the user did not confirm
            // the filter.
            if (!loc.IsOk)
            {
                // When hosted in ZalnoVel only this screen returns; when run on its own, the
                // application is closed.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            #region Excute store procedure
            // GenSql reads the confirmed filter row and builds cmdQuery, which ExcuteReader then
            // runs.
            GenSql();
            dsGlthuetk1tt151 = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt151 == null || dsGlthuetk1tt151.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            #endregion
            
            #region Add 30/10/2015
            dtGlthuetk1tt151 = dsGlthuetk1tt151.Tables[0];
            IsDoanh_nghiep = loc.Doanh_nghiep;
            IsPhu_thuoc = loc.Phu_thuoc;
            IsLien_ket = loc.Lien_ket;
            ngay_ct1 = loc.Tu_ngay;
            ngay_ct2 = loc.Den_ngay;
            // GenSql has already cleared dtInfo and added one row, so this block adds a row only
            // when the table is still empty at this point.
            if (dtInfo.Rows.Count == 0)
            {
                dtInfo.Rows.Add(
                        ngay_ct1,
                        loc.Tu_ngay,
                        loc.Den_ngay,
                        _ten_gd,
                        _ten_ktt,
                        nLanbosung,
                        Sys.Option.M_MA_THUE,//--MST
                        M_DIA_CHI,
                        M_TINH_THANH,
                        M_QUAN_HUYEN,
                        Sys.Option.M_PHONE,
                        M_FAX,
                        M_EMAIL,
                        loc.Doanh_nghiep ? "1" : "0",
                        loc.Phu_thuoc ? "1" : "0",
                        loc.Lien_ket ? "1" : "0",
                        Get_Ky_tinh_Thue(ngay_ct1, ngay_ct2),//--kytinh thue tieng viet
                        Get_Ky_tinh_Thue2(ngay_ct1, ngay_ct2)//-- ky tinh thue Tieng Anh
                     );
            }

            // Because nmau_bc is 0, the first browse setting of the chosen language is always
            // taken.
            nmau_bc = 0;
            if (StartupBase.M_LAN == "V")
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split('|');
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split('|');
            else
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split('|');
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split('|');

            // Element 0 is the field list given to FormBrowse. It is split on ';' again when the
            // field layout is initialized.
            string sFields = sFieldArrays[0];

            oBrowse = new FormBrowse(SysObj, dtGlthuetk1tt151.DefaultView, sFields);
            // F4 is bound to the XML export handler, F7 previews the report, CTRL_R re-runs the
            // query and CTRL_L reopens the filter.
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

            // Window-level keys tick rows, while grid-level keys move between cells.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(DataGrid_EditModeEnded);
            oBrowse.DataGrid.PreviewKeyDown += new KeyEventHandler(DataGrid_PreviewKeyDown);
            // DataGrid_Loaded attaches the row-styling handler and then unhooks itself.
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            // The XML button is added only when the report toolbar is found.
            Object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(tbReport, "tbReport");
            if (tbReport != null)
            {
                  ToolBar toolbar = (ToolBar)tbReport;
                  ToolBarButton button = new ToolBarButton();
                  button.BorderBrush = Brushes.Transparent;
                  button.Name = "btnF4Xml";
                  button.Text = "Xuất XML";
                  button.ToolTip = "F4";
                  button.ImagePath = @"Images\AddNew.png";
                  button.Visibility = System.Windows.Visibility.Collapsed;
                  button.Click += new RoutedEventHandler(exportXml_Click);
                  // Inserting at index 2 shifts the later buttons by one. Items 3 and 4, hidden
                  // next, are therefore the buttons that sat at positions 2 and 3 before the
                  // insert. The new button itself starts collapsed.
                  toolbar.Items.Insert(2, button);

                (toolbar.Items[3] as ToolBarButton).Visibility = System.Windows.Visibility.Collapsed;
                (toolbar.Items[4] as ToolBarButton).Visibility = System.Windows.Visibility.Collapsed;
            }

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

            // The grid shows only rows whose in_ck equals 1. F7 applies the same condition to the
            // printed table.
            Infragistics.Windows.DataPresenter.RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = Namespace + "Browse";
            // ShowDialog blocks until the grid window is closed.
            oBrowse.ShowDialog();
            #endregion
        }

        /// <summary>
        /// Shows the existing filter instance again as a non-modal window and focuses its first
        /// control at Background priority, after the window has rendered. Closing is cancelled and
        /// the form is hidden instead, so the instance can be reopened. Each call attaches one more
        /// identical Closing handler.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;

            (loc as FormFilter).Visibility = System.Windows.Visibility.Visible;
            (loc as FormFilter).Dispatcher.BeginInvoke(
                new Action(() => { loc.SetFirstFocus(); }), DispatcherPriority.Background);
            (loc as FormFilter).Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                (loc as FormFilter).Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Arrow keys and Enter are marked handled even when a modifier is held. In that case
        /// Moving does nothing, so the grid's own handling of these keys never runs.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Return)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        private void Moving(XamDataGrid view, Key key)
        {
            if (ModifierKeys.None == Keyboard.Modifiers)
            {
                switch (key)
                {
                    case Key.Down:
                        MoveDown(view);
                        break;
                    case Key.Up:
                        MoveUp(view);
                        break;
                    case Key.Left:
                        MoveLeft(view);
                        break;
                    case Key.Return:
                    // Enter moves one cell to the right, like the Right arrow.
                    case Key.Right:
                        MoveRight(view);
                        break;
                }
            }
        }

        /// <summary>
        /// Moves to the same column on the previous record, or selects the previous record when no
        /// cell is active. It stops at index 0. Every move starts edit mode on the new position.
        /// </summary>
        private void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null || view.ActiveRecord.Index <= 0) return;
            if (view.ActiveCell == null)
                view.ActiveRecord = (view.Records[view.ActiveRecord.Index - 1] as DataRecord);
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
        private void MoveDown(XamDataGrid view)
        {
            // Stops at the last record, which has index Records.Count - 1.
            if (view.ActiveRecord == null || view.ActiveRecord.Index >= view.Records.Count - 1) return;
            if (view.ActiveCell == null)
                view.ActiveRecord = (view.Records[view.ActiveRecord.Index + 1] as DataRecord);
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
        private void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            // Needs an active cell and stops at field index 0.
            if (view.ActiveCell == null || view.ActiveCell.Field.Index <= 0) return;
            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
        private void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            // The last reachable column index is the first field layout's field count minus one.
            if (view.ActiveCell == null || view.ActiveCell.Field.Index >= view.FieldLayouts[0].Fields.Count - 1) return;
            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Saves a NumBox cell's value to the dmmaubcct table for the current template and the
        /// row's ma_so. If the cell's data changed, it then refreshes the grid. Cells with any
        /// other editor are ignored.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            DataRecord r = e.Cell.Record;
            if (!(e.Editor is NumBox)) return;
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            // en-US is the thread culture while the update runs, and the previous culture is put
            // back after it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string sql = "UPDATE dmmaubcct SET {0} = @value WHERE mau_bc = @mau_bc AND ma_so = @ma_so";
            // The edited field's name is used as the column to update, and the value and the keys
            // are passed as parameters.
            sql = string.Format(sql, e.Cell.Field.Name);
            SqlCommand command = new SqlCommand(sql);
            // An empty cell is stored as 0.
            command.Parameters.AddWithValue("@value", e.Cell.Value.ToString().Equals("") ? (object)0 : e.Cell.Value);
            // Mau_bc includes the "FA_" prefix when M_SETUP_VER55 is 1.
            command.Parameters.AddWithValue("@mau_bc", Mau_bc);
            command.Parameters.AddWithValue("@ma_so", r.Cells["ma_so"].Value.ToString().Trim());
            Sql.ExcuteNonQuery(command);
            Thread.CurrentThread.CurrentCulture = currentCulture;
            if (e.Cell.IsDataChanged)
            {
                // The refresh re-runs cmdQuery, so rows computed from the edited value are
                // reloaded.
                oBrowse_CTRL_R(null, null);
            }
        }


        /// <summary>
        /// Maps a value to true unless its trimmed text is "2", and maps null or DBNull to false.
        /// For example, " 2 " gives false and "3" gives true. ConvertBack gives "0" for null and
        /// the value's text otherwise.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        private class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull) return false;

                return value.ToString().Trim() != "2";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull) return "0";
                return value.ToString();
            }
        }

        /// <summary>
        /// Gives field index 3 a NumBox style that is read-only except on rows whose hidden kind
        /// cell is "3". It also hides kind and shows tk_no and tk_co as non-editable links.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            string sFields = sFieldArrays[0];
            // arr[4] is read below, so the field list needs at least five ';'-separated parts.
            string[] arr = sFields.Split(';');
            string mask = string.Empty;
            string format = (string)SysObj.GetOption("M_IP_TIEN");
            XamDataGrid grid = sender as XamDataGrid;

            // When the fifth part contains ":I0" in any case, ";#" is appended. This adds the
            // section that .NET numeric formats apply to negative values.
            if (arr[4].Length > 0 && arr[4].ToUpper().Contains(":I0")) format += ";#";
            // Example: if GetFormatDecimal returns 2 for the money format, the mask becomes
            // "{double:-16.2}".
            mask += "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            Style numbox = new Style(typeof(NumBox));
            Setter Mask = new Setter(XamMaskedEditor.MaskProperty, mask);
            Setter Format = new Setter(ValueEditor.FormatProperty, format);
            Setter FormatProvider = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter PromptChar = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter IsReadOnly = new Setter(ValueEditor.IsReadOnlyProperty, true);
            numbox.Setters.Add(Mask);
            numbox.Setters.Add(Format);
            numbox.Setters.Add(FormatProvider);
            numbox.Setters.Add(PromptChar);
            numbox.Setters.Add(IsReadOnly);

            DataTrigger dataTrigger = new DataTrigger();
            // The trigger finds the cell's presenter and reads the kind cell of the same record. A
            // value of "3" switches read-only off.
            dataTrigger.Binding = new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1), Path = new PropertyPath("Record.Cells[kind].Value") };
            dataTrigger.Value = "3";
            Setter setter = new Setter(ValueEditor.IsReadOnlyProperty, false);
            dataTrigger.Setters.Add(setter);
            numbox.Triggers.Add(dataTrigger);

            // Field 3 is addressed by position, so the order of the field list decides which
            // column becomes editable.
            grid.FieldLayouts[0].Fields[3].Settings.EditorStyle = numbox;
            // A width of 0 hides kind while keeping its value available to the trigger.
            grid.FieldLayouts[0].Fields["kind"].Width = new FieldLength(0);
            grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;
        }

        /// <summary>
        /// Copies the filter row and the filter form's values into the static fields, rebuilds
        /// dtInfo as exactly one row and creates a new cmdQuery. It must run after the filter is
        /// confirmed, because refreshes, edits and printing depend on what it sets.
        /// </summary>
        public void GenSql()
        {

            FormFilter filterForm = (FormFilter)loc;
            // Direct int casts require these columns to hold non-null integers.
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam1"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];
            //------Them thong tin 09/10/2015-----
            Bo_sung = loc.So_lan;
            Gia_han = loc.Gia_han;
            IsDoanh_nghiep = loc.Doanh_nghiep;
            IsPhu_thuoc = loc.Phu_thuoc;
            IsLien_ket = loc.Lien_ket;
            ngay_ct1 = loc.Tu_ngay;
            ngay_ct2 = loc.Den_ngay;
            // Clearing first keeps dtInfo at exactly one row after each call.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(
                        ngay_ct1,
                        loc.Tu_ngay,
                        loc.Den_ngay,
                        _ten_gd,
                        _ten_ktt,
                        nLanbosung,
                        Sys.Option.M_MA_THUE,//--MST
                        M_DIA_CHI,
                        M_TINH_THANH,
                        M_QUAN_HUYEN,
                        Sys.Option.M_PHONE,
                        M_FAX,
                        M_EMAIL,
                        loc.Doanh_nghiep ? "1":"0",
                        loc.Phu_thuoc ? "1" : "0",
                        loc.Lien_ket ? "1" : "0",
                        Get_Ky_tinh_Thue(ngay_ct1, ngay_ct2),
                        Get_Ky_tinh_Thue2(ngay_ct1, ngay_ct2)
                     );
            // store_proc holds the name of the procedure, so the command type is set to
            // StoredProcedure.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = loc.Ma_dvcs.Trim();
            // @Mau receives the raw parameter rather than Mau_bc, so it never carries the "FA_"
            // prefix.
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = drCommandInfo["parameter"].ToString().Trim();
            // @Advance is sent only when the text is non-empty and does not contain "1=1". For
            // example, "1=1" on its own leaves the parameter out.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Re-runs cmdQuery, rebinds the grid to the new first table, restores an active record and
        /// rebuilds the summaries. If the current or the new result is null, the old data stays.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
            // Because the first record was just made active, nActiveIndex is 0 whenever the grid
            // had records.
            int nActiveIndex = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                nActiveIndex = oBrowse.DataGrid.ActiveRecord.Index;
            DataSet data = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt151 == null || data == null)
                return;
            dsGlthuetk1tt151 = data;
            dtGlthuetk1tt151 = dsGlthuetk1tt151.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt151.DefaultView;

            // The saved index is restored only if it still lies inside the reloaded records.
            if (nActiveIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[nActiveIndex];

            // Summary definitions are cleared and rebuilt because the data source has been
            // replaced.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // The XML button calls the same handler as the F4 key.
            oBrowse_F4(null, null);
        }


        private void oBrowse_F4(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attaches a handler that restyles every record whose presenter exists each time the
        /// records in view change. Records that are not realised have no presenter and are skipped.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged +=
                delegate(object s, RecordsInViewChangedEventArgs args)
                {
                    for (int i = 0; i < grid.Records.Count; ++i)
                    {
                        DataRecord record = grid.Records[i] as DataRecord;
                        if (record == null)
                            continue;

                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);
                        if (recordPresenter == null)
                            continue;


                        if (record.RecordType == RecordType.DataRecord)
                        {
                            // Each data item must be a DataRowView with a bold column. "1" means
                            // bold, "2" means italic and any other value means plain text.
                            string bold = (record.DataItem as DataRowView)["bold"].ToString();
                            switch (bold)
                            {
                                case "1": recordPresenter.FontWeight = FontWeights.Bold; recordPresenter.FontStyle = FontStyles.Normal; break;
                                case "2": recordPresenter.FontWeight = FontWeights.Normal; recordPresenter.FontStyle = FontStyles.Italic; break;
                                default: recordPresenter.FontWeight = FontWeights.Normal; recordPresenter.FontStyle = FontStyles.Normal; break;
                            }
                        }
                    }
                };
            // Unhooking makes sure the view-change handler is attached only once.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// Opens the active row in a dialog that works on a copy. If the dialog is confirmed, the
        /// copy is saved with UpdateTax and then copied back into the grid row.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            Infragistics.Windows.DataPresenter.DataRecord r = this.oBrowse.ActiveRecord;
            // Clone copies only the schema. The row is then copied in, so cancelling the dialog
            // leaves the grid row untouched.
            DataTable dt = dtGlthuetk1tt151.Clone();
            dt.Rows.Add((r.DataItem as DataRowView).Row.ItemArray);
            GlqtttnTT156F3 f = new GlqtttnTT156F3 { DataContext = dt };
            if (!f.ShowDialog()) return;
            UpdateTax(dt.Rows[0]);
            (r.DataItem as DataRowView).Row.ItemArray = dt.Rows[0].ItemArray;
        }

        /// <summary>
        /// Writes chi_tieu and the four amounts to Ctthuetk1tt151, keyed by Nam2, Ky2, stt and
        /// ma_so, with en-US as the thread culture.
        /// </summary>
        private void UpdateTax(DataRow dataRow)
        {
            var currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            object ten_chi_tieu = dataRow["chi_tieu"];
            object ds = dataRow["ds"];
            object ds_nt = dataRow["ds_nt"];
            object thue = dataRow["thue"];
            object thue_nt = dataRow["thue_nt"];
            object stt = dataRow["stt"];
            object ma_so = dataRow["ma_so"];
            // Null or DBNull amounts are written as 0.
            if (ds == null || ds is DBNull)
                ds = 0;
            if (ds_nt == null || ds_nt is DBNull)
                ds_nt = 0;
            if (thue == null || thue is DBNull)
                thue = 0;
            if (thue_nt == null || thue_nt is DBNull)
                thue_nt = 0;
            string sql = "UPDATE Ctthuetk1tt151 SET chi_tieu = @chi_tieu, ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt AND ma_so = @ma_so";
            Debug.WriteLine(sql);
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.AddWithValue("@chi_tieu", Convert.ToString(ten_chi_tieu));
            command.Parameters.AddWithValue("@ds", ds);
            command.Parameters.AddWithValue("@ds_nt", ds_nt);
            command.Parameters.AddWithValue("@thue", thue);
            command.Parameters.AddWithValue("@thue_nt", thue_nt);
            // The end of the selected range supplies the year and period keys.
            command.Parameters.AddWithValue("@nam", Nam2);
            command.Parameters.AddWithValue("@ky", Ky2);
            // A null stt is sent as DBNull.
            command.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            command.Parameters.AddWithValue("@ma_so", Convert.ToString(ma_so));
            Sql.ExcuteNonQuery(command);
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }

        public static string FcCaption
        {
            get { return StartupBase.M_LAN == "V" ? "Ngoại tệ" : "Fc"; }
        }

        /// <summary>
        /// Ctrl+A ticks all rows, Ctrl+U unticks them and Space toggles the active row. Modifiers
        /// are compared exactly, so Ctrl+Shift+A does nothing.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space)) SelectEntry();
        }

        /// <summary>
        /// Previews the report named by rep_file. The dataset holds a copy of dtInfo as table 0 and
        /// a snapshot of the grid view as table 1.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager mngr = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
            DataSet dsPrint = new DataSet();
            dsPrint.Tables.Add(dtInfo.Copy());
            dsPrint.Tables.Add(dtGlthuetk1tt151.DefaultView.ToTable());
            // The filter is set on the copied table's view, which keeps only rows with in_ck = 1.
            dsPrint.Tables[1].DefaultView.RowFilter = "in_ck = 1";
            mngr.Preview(dsPrint);
        }

        /// <summary>
        /// Commits the active edit and record, gathers the ticked rows, re-runs cmdQuery and makes
        /// the last record active. When no row is ticked, it only moves to the last record.
        /// </summary>
        private void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            int nActiveIndex = oBrowse.DataGrid.ActiveRecord.Index;
            DataRow[] re = dtGlthuetk1tt151.Select("tag = true");
            if (!re.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }

            string p = "";
            // recno is read as Int64. For example, recno 7 and 12 give "007,012" once the leading
            // comma is removed. The list is only written to debug output.
            foreach (DataRow r in re) p += "," + ((Int64)r["recno"]).ToString("000");
            p = p.Substring(1);
            Debug.WriteLine(p);
            DataSet data = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt151 == null || data == null)
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            dsGlthuetk1tt151 = data;
            dtGlthuetk1tt151 = dsGlthuetk1tt151.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt151.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        private void SelectEntry()
        {
            DataRecord rec = (oBrowse.DataGrid.ActiveRecord as DataRecord);
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell c1 = rec.Cells["tag"];
            // An empty tag becomes false, so the first Space on such a row leaves it unticked.
            // Later presses flip it.
            if (c1.Value == null || c1.Value is DBNull) c1.Value = false;
            else c1.Value = !(bool)c1.Value;
        }

        /// <summary>
        /// Writes the tag through each row's DataRowView and commits every record so the grid shows
        /// the change.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = (oBrowse.DataGrid.Records[i] as DataRecord);
                (rec.DataItem as DataRowView)["tag"] = tag;
                rec.Update();
            }
        }

        /// <summary>
        /// In .NET the "/" in "dd/MM/yyyy" is replaced by the culture's date separator, and Replace
        /// turns a "-" separator back into "/". The year shown is taken from the end date.
        /// </summary>
        public static string Get_Ky_tinh_Thue(DateTime ngay_ct1, DateTime ngay_ct2)
        {
            string sTuNgay = ngay_ct1.ToString("dd/MM/yyyy").Replace("-", "/");
            string sDenNgay = ngay_ct2.ToString("dd/MM/yyyy").Replace("-", "/");
            return string.Format("Kỳ tính thuế: Năm {0} từ ngày {1} đến ngày {2}", ngay_ct2.Year, sTuNgay, sDenNgay);
        }

        /// <summary>
        /// English text of the same period, built the same way as Get_Ky_tinh_Thue.
        /// </summary>
        public static string Get_Ky_tinh_Thue2(DateTime ngay_ct1, DateTime ngay_ct2)
        {
            string sTuNgay = ngay_ct1.ToString("dd/MM/yyyy").Replace("-", "/");
            string sDenNgay = ngay_ct2.ToString("dd/MM/yyyy").Replace("-", "/");
            return string.Format("Tax period: Year {0} from {1} to {2}", ngay_ct2.Year, sTuNgay, sDenNgay);
        }

        /// <summary>
        /// Returns a quarter number only for quarter-end months: 3 gives 1, 6 gives 2, 9 gives 3
        /// and 12 gives 4. Any other month, such as 5, gives 0.
        /// </summary>
        public static int GetQui(DateTime ngay_ct2)
        {
            switch (ngay_ct2.Month)
            {
                case 3: return 1;
                case 6: return 2;
                case 9: return 3;
                case 12: return 4;
            }
            return 0;
        }
        //---------------XML------------------
        private static string _XML = "";
        public static string TemplateFields { get; set; }
        #region XML
        /// <summary>
        /// Reads the K_XML option once and caches it with a trailing backslash added. For example,
        /// "Out" becomes "Out\". An empty option becomes "\", which is also cached, so the option
        /// is not read again.
        /// </summary>
        public static string K_XML
        {
            get
            {
                if (_XML != "")
                    return _XML;
                else
                {
                    _XML = Sys.Option["K_XML"].ToString();
                    if (!_XML.EndsWith("\\"))
                        _XML += "\\";
                    return _XML;
                }
            }
        }
        #endregion

    }
}
