/*
 * Runs one tax report screen. It loads the command row and company options, then shows a filter
 * dialog whose form depends on the report template code. It builds a stored-procedure command from
 * the filter and shows the result in a browse grid, with keyboard navigation, in-place numeric
 * editing and a toolbar button for XML export. Static state carries the data between steps: the
 * filter row, the header info table, the query command and the result table. Show must call GenSql
 * before any refresh, edit or preview handler runs, because those handlers reuse cmdQuery and
 * dtInfo.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Linq;

namespace GlqtttnTT156
{
    public class StartUp : StartupBase
    {
        #region Fields

        /// <summary>
        /// Picks between the Vbrowse1/Ebrowse1 and Vbrowse2/Ebrowse2 definitions; Show resets it to
        /// 0 just before choosing, so the first definitions are the ones read.
        /// </summary>
        private int nmau_bc = 0;
        /// <summary>
        /// The filter dialog created in Show. GenSql reads its selections, and CTRL+L shows the
        /// same instance again instead of creating a new one.
        /// </summary>
        private ILoc loc = null;
        /// <summary>
        /// Grid position saved before an edit-triggered reload. The RecordsInViewChanged handler
        /// restores it once, then resets this to -1 and cur_activeCell to empty.
        /// </summary>
        private int cur_activeRecord = -1;
        private string cur_activeCell = string.Empty;

        #endregion

        #region Constructors

        public StartUp()
        {
        }

        #endregion

        #region Variables

        /// <summary>
        /// Dataset returned by the stored procedure. Show appends dtFilter to it, and a successful
        /// refresh replaces it.
        /// </summary>
        private static DataSet dsGlthuetk1tt156;
        /// <summary>
        /// Single-row table bound as the filter dialog's DataContext; GenSql reads its row 0.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// Command definition row; Show, GenSql and the report handlers read the columns
        /// Vbrowse1/Ebrowse1, parameter, store_proc, Bar, Bar2 and rep_file from it.
        /// </summary>
        private static DataRow drCommandInfo = null;
        private FormBrowse oBrowse = null;
        /// <summary>
        /// Single-row header table for the printed report. It is cleared and refilled on each
        /// GenSql call and copied into the report dataset by F7.
        /// </summary>
        private static DataTable dtInfo = null;
        public static DataTable dtGlthuetk1tt156;
        /// <summary>
        /// Stored-procedure command built by GenSql; the refresh handlers execute it again as is.
        /// </summary>
        private static SqlCommand cmdQuery = null;
        /// <summary>
        /// Browse definition split on '|': entry 0 is the grid field list and entry 1 is the
        /// template field text.
        /// </summary>
        private static string[] sFieldArrays = null;
        /// <summary>
        /// Period and year copied from the filter row in GenSql; UpdateTax uses Ky2 and Nam2 as
        /// part of its row key.
        /// </summary>
        public static int Nam1, Ky1;
        public static int Nam2, Ky2;

        public static string Mau_bc = "";
        /// <summary>
        /// Overwritten in Show from the M_MA_NT0 option; ReportTypeCaption shows it.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        public static DateTime M_ngay_ct0 = new DateTime();
        public static string Ip_gia = "";
        public static string Ip_gia_nt = "";
        public static string Ip_tien = "";
        public static string Ip_tien_nt = "";
        public static string Ip_sl = "";
        public static bool IsDoanh_nghiep = false;
        public static bool IsPhu_thuoc = false;
        public static bool IsLien_ket = false;
        public static int nLanbosung = 0;
        private static string M_MST = "";
        /// <summary>
        /// Default text used only when GetRegInfo returns no table; otherwise Show replaces it from
        /// the registration info.
        /// </summary>
        private static string M_DIA_CHI = "Liên hệ với Contoso để biết thêm chi tiết";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        /// <summary>
        /// Output folder for XML, read from options; Show makes sure it ends with a backslash so
        /// file names can be appended directly.
        /// </summary>
        public static string K_XML = "";
        /// <summary>
        /// Filled from the filter dialog's So_lan in GenSql.
        /// </summary>
        public static int Bo_sung = 0;
        public static string Gia_han = "";
        public static DateTime ngay_ct1 = new DateTime(), ngay_ct2 = new DateTime();
        /// <summary>
        /// Signer names read from options in Show and written into the dtInfo header row by GenSql.
        /// </summary>
        private string _ten_gd = "", _ten_ktt = "";
        #endregion

        /// <summary>
        /// Sets the namespace used by the base class before building the screen for the current
        /// menu id.
        /// </summary>
        public override void Run()
        {
            Namespace = "GlqtttnTT156";
            Show(Menu_Id);
        }

        private static string f = "";
        /// <summary>
        /// Second '|' segment of the language's browse definition, set at the start of Show.
        /// </summary>
        public static string TemplateFields
        {
            get { return f; }
            set { f = value; }
        }

        /// <summary>
        /// Drives the whole screen: reads settings, shows the filter, queries, then shows the modal
        /// browse window. It returns early, and shuts down when not hosted in ZalnoVel, if the
        /// filter is cancelled or the query returns no tables.
        /// </summary>
        private void Show(string id)
        {

            // Every later lookup in this class reads columns from this command row.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            // The browse definition must contain a '|' so that index 1 exists; Vietnamese ("V")
            // uses the V columns and any other language the E columns.
            if (StartupBase.M_LAN == "V")
                StartUp.TemplateFields = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray())[1];
            else
                StartUp.TemplateFields = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray())[1];

            // The trimmed template code decides which filter form is used and how the tax-period
            // text is worded.
            Mau_bc = drCommandInfo["parameter"].ToString().Trim();
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            object mtengd = SysObj.GetOption("M_TEN_GD");
            _ten_gd = mtengd.ToString();
            object mtenktt = SysObj.GetOption("M_TEN_KTT");
            _ten_ktt = mtenktt.ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            // Row 5 of the registration table supplies the address; with a null table the default
            // text stays.
            DataTable reginfo = StartupBase.SysObj.GetRegInfo();
            if (reginfo != null)
            {
                M_DIA_CHI = reginfo.Rows[5]["content"].ToString();
            }
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            if (!K_XML.EndsWith("\\"))
                K_XML += "\\";
            Ip_gia = SysObj.GetOption("M_IP_GIA").ToString();
            Ip_gia_nt = SysObj.GetOption("M_IP_GIA_NT").ToString();
            Ip_tien = SysObj.GetOption("M_IP_TIEN").ToString();
            Ip_tien_nt = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Ip_sl = SysObj.GetOption("M_IP_SL").ToString();
            // Returns without showing anything when the command row is missing or has no columns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            // Column order here must match the value order in GenSql's Rows.Add, because that call
            // fills the row by position.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(System.DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add("bosunglan");
            dtInfo.Columns.Add("M_MST");
            dtInfo.Columns.Add("M_DIA_CHI");
            dtInfo.Columns.Add("M_TINH_THANH");
            dtInfo.Columns.Add("M_QUAN_HUYEN");
            dtInfo.Columns.Add("M_PHONE");
            dtInfo.Columns.Add("M_FAX");
            dtInfo.Columns.Add("M_EMAIL");
            dtInfo.Columns.Add("Doanh_nghiep");
            dtInfo.Columns.Add("Phu_thuoc");
            dtInfo.Columns.Add("Lien_ket");
            dtInfo.Columns.Add("Ky_tinh_thue_tt");
            dtInfo.Columns.Add("Ky_tinh_thue_tt2");

            // A fresh filter table is built on each Show, so it does not belong to any dataset yet
            // and can be added to the result dataset later.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("ky1", typeof(int));
            dtFilter.Columns.Add("nam1", typeof(int));
            dtFilter.Columns.Add("ky2", typeof(int));
            dtFilter.Columns.Add("nam2", typeof(int));
            dtFilter.Columns.Add("mau_bc", typeof(int));
            // mon1 and mon2 are empty, so both periods become the current month; run in May, ky1 =
            // ky2 = 5 and both dates become the first of May of the current year. The try only
            // logs a failed conversion.
            int ky1 = 1, ky2 = 1;
            ngay_ct1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            ngay_ct2 = ngay_ct1;
            try
            {
                object mon1 = "", mon2 = "";
                ky1 = mon1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(mon1);
                ky2 = mon2.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(mon2);
                ngay_ct1 = new DateTime(DateTime.Now.Year, ky1, 1);
                ngay_ct2 = new DateTime(DateTime.Now.Year, ky2, 1);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            // Values go in column order ky1, nam1, ky2, nam2, mau_bc; AcceptChanges marks the row
            // unchanged.
            dtFilter.Rows.Add(ky1, DateTime.Now.Year, ky2, DateTime.Now.Year, 1);
            dtFilter.AcceptChanges();

            // GLQTTTN1TT156 and GLQTTTN2TT156 get their own filter forms; any other code uses the
            // general form with the code passed in.
            if (Mau_bc == "GLQTTTN1TT156")
                loc = new GlqtttnTT156PLLoc();
            else if (Mau_bc == "GLQTTTN2TT156")
                loc = new GlqtttnTT156TTLoc(Mau_bc);
            else
                loc = new GlqtttnTT156Loc(Mau_bc);
            (loc as FormFilter).DisplayLanguage = StartupBase.M_LAN;
            (loc as FormFilter).DataContext = dtFilter;
            (loc as FormFilter).BindingSysObj = StartupBase.SysObj;
            (loc as FormFilter).Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString());
            SysFunc.LoadIcon(loc as FormFilter);
            // Gives the filter form a reference back to this object.
            loc.XuLy = this;
            if (StartupBase.M_LAN != "V")
                (loc as FormFilter).Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString());
            (loc as FormFilter).ShowDialog();
            // When the filter dialog is cancelled, a standalone run shuts the application down.
            // Under ZalnoVel it only returns, so the host keeps running.
            if (!loc.IsOk)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
            // Runs only after the dialog closed with IsOk, because GenSql reads the filter row and
            // the dialog's choices.
            GenSql();
            dsGlthuetk1tt156 = Sql.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt156 == null || dsGlthuetk1tt156.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }
            dtGlthuetk1tt156 = dsGlthuetk1tt156.Tables[0];
            // The filter table travels with the result data in the same dataset.
            dsGlthuetk1tt156.Tables.Add(dtFilter);


            // Copies the dialog's entity-type flags into static fields, as GenSql also does.
            IsDoanh_nghiep = loc.Doanh_nghiep;
            IsPhu_thuoc = loc.Phu_thuoc;
            IsLien_ket = loc.Lien_ket;

            ngay_ct1 = loc.Tu_ngay;
            ngay_ct2 = loc.Den_ngay;


            nmau_bc = 0;

            if (StartupBase.M_LAN == "V")
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());


            // Semicolon-separated entries of the form name:format…; Verify and
            // DataGrid_FieldLayoutInitialized read the same string.
            string fieldList = sFieldArrays[0];

            Verify(dtGlthuetk1tt156, fieldList);

            // The grid binds to the table's DefaultView, so sorting and filtering in the grid act
            // on that view.
            oBrowse = new FormBrowse(SysObj, dtGlthuetk1tt156.DefaultView, fieldList);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.DataGrid.EditModeEnded += new EventHandler<Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs>(DataGrid_EditModeEnded);
            oBrowse.DataGrid.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(DataGrid_PreviewKeyDown);
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            // When the report toolbar exists, an XML export button is inserted at position 2. This
            // shifts the old items 2 and 3 to positions 3 and 4, which are then collapsed; with
            // items a,b,c,d,e the result is a,b,X and visible e, with c and d hidden.
            object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(tbReport, "tbReport");
            if (tbReport != null)
            {
                ToolBar tbr = tbReport as ToolBar;

                ToolBarButton btn = new ToolBarButton();
                {
                    btn.BorderBrush = Brushes.Transparent;
                    btn.Name = "btnF4Xml";
                    btn.Text = "Xuất XML";
                    btn.ToolTip = "F4";
                    btn.ImagePath = @"Images\AddNew.png";

                    btn.Click += new RoutedEventHandler(exportXml_Click);
                };

                tbr.Items.Insert(2, btn);
                (tbr.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                (tbr.Items[4] as ToolBarButton).Visibility = Visibility.Collapsed;
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            // Identifier for the browse window's language resources.
            oBrowse.frmBrw.LanguageID = "GlqtttnTT156Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Shows the hidden filter form again with focus on its first control. The Closing handler
        /// cancels the close and hides the window so it can be reused; each call attaches one more
        /// such handler.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            (loc as FormFilter).Visibility = Visibility.Visible;
            (loc as FormFilter).Dispatcher.BeginInvoke(new Action(() =>
            {
                loc.SetFirstFocus();
            }), DispatcherPriority.Background);
            (loc as FormFilter).Closing += ((ss, ee) =>
            {
                ee.Cancel = true;
                (loc as FormFilter).Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Arrow keys and Enter are marked handled so the grid's own navigation does not run.
        /// Movement then happens only when no modifier is held.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up ||
                e.Key == System.Windows.Input.Key.Down ||
                e.Key == System.Windows.Input.Key.Left ||
                e.Key == System.Windows.Input.Key.Right ||
                e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        /// <summary>
        /// Return behaves like Right, moving to the next cell on the same record.
        /// </summary>
        private void Moving(XamDataGrid view, System.Windows.Input.Key key)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                switch (key)
                {
                    case System.Windows.Input.Key.Down: MoveDown(view); break;
                    case System.Windows.Input.Key.Up: MoveUp(view); break;
                    case System.Windows.Input.Key.Left: MoveLeft(view); break;
                    case System.Windows.Input.Key.Return:
                    case System.Windows.Input.Key.Right: MoveRight(view); break;
                }
            }
        }

        /// <summary>
        /// Keeps the same column on the previous record, or moves the whole record when no cell is
        /// active, then reopens edit mode. Nothing happens on the first record.
        /// </summary>
        private void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null || view.ActiveRecord.Index <= 0)
                return;

            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index - 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveDown(XamDataGrid view)
        {
            // Nothing happens on the last record, so movement stops at the grid's end.
            if (view.ActiveRecord == null || view.ActiveRecord.Index >= view.Records.Count - 1)
                return;

            if (view.ActiveCell == null)
                view.ActiveRecord = view.Records[view.ActiveRecord.Index + 1];
            else
                view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null)
                return;

            // No move at the first field, or when only a record and no cell is active.
            if (view.ActiveCell == null || view.ActiveCell.Field.Index <= 0)
                return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null)
                return;

            // The upper bound comes from the first field layout's field count, including the
            // hidden kind column.
            if (view.ActiveCell == null || view.ActiveCell.Field.Index >= view.FieldLayouts[0].Fields.Count - 1)
                return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Runs only for numeric NumBox editors. It writes the cell to the dmmaubcct column named
        /// like the grid field, keyed by template code and row ma_so. If the value changed, it
        /// saves the position and reloads the grid.
        /// </summary>
        void DataGrid_EditModeEnded(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            DataRecord record = e.Cell.Record;
            if (!(e.Editor is NumBox))
                return;
            string sql = "UPDATE dmmaubcct SET [{0}] = @value WHERE mau_bc = @mau_bc AND ma_so = @ma_so";
            // Doubling ']' keeps the field name inside the bracketed SQL identifier.
            sql = string.Format(sql, e.Cell.Field.Name.Replace("]", "]]"));
            SqlCommand command = new SqlCommand(sql);
            // An empty cell is stored as "0", and commas become dots, so "12,5" is sent as "12.5".
            command.Parameters.AddWithValue("@value", e.Cell.Value.ToString().Equals("") ? "0" : e.Cell.Value.ToString().Trim().Replace(",", "."));
            command.Parameters.AddWithValue("@mau_bc", Mau_bc);
            command.Parameters.AddWithValue("@ma_so", record.Cells["ma_so"].Value.ToString().Trim());
            SysObj.ExcuteNonQuery(command);
            // The database update runs for every numeric edit; only the reload depends on
            // IsDataChanged. The reload uses cmdQuery as GenSql built it.
            if (e.Cell.IsDataChanged)
            {
                cur_activeRecord = oBrowse.DataGrid.ActiveRecord.Index;
                cur_activeCell = oBrowse.DataGrid.ActiveCell.Field.Name;
                oBrowse_CTRL_R(null, null);
            }
        }

        /// <summary>
        /// Gives field 4 a numeric editor style that is read-only by default and editable only on
        /// rows whose kind cell is "2". It also hides the kind column, which the trigger still
        /// needs as data.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            string fieldList = sFieldArrays[0];
            string[] str = fieldList.Split(';');
            
            string mask = string.Empty;
            string formatstr = (string)SysObj.GetOption("M_IP_TIEN");

            XamDataGrid dataGrid = sender as XamDataGrid;

            // str[4] is the fifth field-list entry; when its text contains ":I0" in any letter
            // case, ";#" is appended to the money format.
            if (str[4].Length > 0)
                if (str[4].ToUpper().Contains(":I0"))
                    formatstr += ";#";

            // The mask uses the decimal count that SysFunc.GetFormatDecimal derives from
            // M_IP_TIEN; if that count is 2, the mask is "{double:-16.2}".
            mask = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal(SysObj.GetOption("M_IP_TIEN"))) + "}";
            Style style = new Style(typeof(NumBox));
            Setter m = new Setter(XamMaskedEditor.MaskProperty, mask);
            Setter f = new Setter(ValueEditor.FormatProperty, formatstr);
            Setter z = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter p = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter ro = new Setter(ValueEditor.IsReadOnlyProperty, true);
            style.Setters.Add(m);
            style.Setters.Add(f);
            style.Setters.Add(z);
            style.Setters.Add(p);
            style.Setters.Add(ro);

            DataTrigger trigger = new DataTrigger();
            Binding b = new Binding();
            // Binds from the editor up to its CellValuePresenter and reads the kind cell of the
            // same record.
            b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            b.Path = new PropertyPath("Record.Cells[kind].Value");

            Setter s1 = new Setter();
            s1.Property = ValueEditor.IsReadOnlyProperty;
            s1.Value = false;

            trigger.Binding = b;
            trigger.Value = "2";
            trigger.Setters.Add(s1);
            style.Triggers.Add(trigger);

            // The style is applied by position, so the editable numeric column must be the fifth
            // field in the layout.
            dataGrid.FieldLayouts[0].Fields[4].Settings.EditorStyle = style;

            // Zero width hides the kind column while its value stays bound for the trigger.
            dataGrid.FieldLayouts[0].Fields["kind"].Width = new FieldLength(0);
        }

        /// <summary>
        /// Copies the filter row and the dialog choices into static fields, rebuilds the one header
        /// row in dtInfo and creates a new stored-procedure command. It must run after the filter
        /// dialog and before any query.
        /// </summary>
        public void GenSql()
        {
            // The unboxing casts depend on these filter columns being typed int, as Show creates
            // them.
            Ky1 = (int)dtFilter.Rows[0]["ky1"];
            Nam1 = (int)dtFilter.Rows[0]["nam1"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"];
            Nam2 = (int)dtFilter.Rows[0]["nam2"];

            Bo_sung = loc.So_lan;
            Gia_han = loc.Gia_han;
            IsDoanh_nghiep = loc.Doanh_nghiep;
            IsPhu_thuoc = loc.Phu_thuoc;
            IsLien_ket = loc.Lien_ket;

            ngay_ct1 = loc.Tu_ngay;
            ngay_ct2 = loc.Den_ngay;
            dtInfo.Rows.Clear();
            // Values are placed by position into the dtInfo columns; the flags become "1" or "0",
            // and the last two entries are the Vietnamese and English period texts.
            dtInfo.Rows.Add(ngay_ct1, loc.Tu_ngay, loc.Den_ngay, _ten_gd, _ten_ktt, nLanbosung, M_MST,
                M_DIA_CHI, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL,
                loc.Doanh_nghiep ? "1" : "0", loc.Phu_thuoc ? "1" : "0", loc.Lien_ket ? "1" : "0",
                Get_Ky_tinh_Thue(ngay_ct1, ngay_ct2), Get_Ky_tinh_Thue2(ngay_ct1, ngay_ct2));

            // The procedure name comes from the command row, and the template code is passed as
            // @Mau.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Period1", System.Data.SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", System.Data.SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", System.Data.SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", System.Data.SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", System.Data.SqlDbType.VarChar).Value = loc.Ma_dvcs.Trim();
            cmdQuery.Parameters.Add("@Mau", System.Data.SqlDbType.VarChar).Value = drCommandInfo["parameter"].ToString().Trim();

            // @Advance is added only for a non-empty filter without "1=1"; "ma_kh = 'A'" is
            // passed, while any text containing "1=1" is dropped.
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0)
                if (loc.AdvanceFilter.IndexOf("1=1") == -1)
                    cmdQuery.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }

        /// <summary>
        /// Re-executes cmdQuery and rebinds the grid. The first record is made active before recno
        /// is read, so recno is 0 whenever records exist and the first record is active after the
        /// reload.
        /// </summary>
        public void oBrowse_CTRL_R(Object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
            int recno = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                recno = oBrowse.DataGrid.ActiveRecord.Index;

            DataSet ds = Sql.ExcuteReader(cmdQuery);
            // On a null result the current data and binding are kept.
            if (dsGlthuetk1tt156 == null || ds == null)
                return;
            dsGlthuetk1tt156 = ds;
            dtGlthuetk1tt156 = dsGlthuetk1tt156.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt156.DefaultView;
            if (recno < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[recno];
            // Summaries are cleared before UpdateSumaryFields rebuilds them for the new data
            // source.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Checks each name before ':' in the field list against the table columns and writes a
        /// debug line for each missing one; it changes nothing and throws nothing.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;

            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection columns = data.Columns;
            string[] arr = fieldList.Split(";".ToCharArray());
            foreach (string s in arr)
            {
                string[] item = s.Split(":".ToCharArray());
                if (!columns.Contains(item[0]))
                    Debug.WriteLine(String.Format("Column {0} is invalid.", item[0]));
            }
        }

        /// <summary>
        /// The toolbar button and the F4 key open the same dialog.
        /// </summary>
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the GlqtttnTT156F4 dialog modally, titled from Bar, or from Bar2 when the language
        /// is not "V".
        /// </summary>
        private void oBrowse_F4(Object sender, EventArgs e)
        {
            GlqtttnTT156F4 dialog = new GlqtttnTT156F4();
            dialog.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            if (StartupBase.M_LAN != "V")
                dialog.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            dialog.ShowDialog();
        }

        /// <summary>
        /// Detaches itself so the RecordsInViewChanged handler is attached only once per grid.
        /// After each change of the rows in view, that handler sets bold or normal weight from each
        /// row's "bold" column and restores a saved position.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            grid.Loaded -= DataGrid_Loaded;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        // Records without a presenter are skipped; only those currently shown get
                        // a font weight.
                        RecordPresenter rp = RecordPresenter.FromRecord(record);
                        if (rp != null && record.RecordType == RecordType.DataRecord)
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                rp.FontWeight = System.Windows.FontWeights.Bold;
                            }
                            else
                            {
                                rp.FontWeight = System.Windows.FontWeights.Normal;
                            }
                    }
                }

                // Restores the position saved by DataGrid_EditModeEnded once, skipping it if the
                // row count shrank, then clears the saved values.
                if (cur_activeRecord > -1)
                {
                    if (cur_activeRecord < oBrowse.DataGrid.Records.Count)
                    {
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[cur_activeRecord];
                        if (!string.IsNullOrEmpty(cur_activeCell))
                            oBrowse.DataGrid.ActiveCell = (oBrowse.DataGrid.ActiveRecord as DataRecord).Cells[cur_activeCell];
                    }
                    cur_activeRecord = -1;
                    cur_activeCell = string.Empty;
                }
            };
        }

        /// <summary>
        /// Edits a copy of the active row in a dialog. If the dialog confirms, it writes the copy
        /// to Ctthuetk1tt156 and then copies the edited values back into the grid's row.
        /// </summary>
        private void oBrowse_F3(Object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            DataRecord record = oBrowse.ActiveRecord;
            // Clone gives the same columns without rows, so the single copied row matches the
            // dialog's bindings.
            DataTable dt = dtGlthuetk1tt156.Clone();
            dt.Rows.Add((record.DataItem as DataRowView).Row.ItemArray);
            GlqtttnTT156F3 dialog = new GlqtttnTT156F3() { DataContext = dt };
            if (!dialog.ShowDialog())
                return;

            UpdateTax(dt.Rows[0]);
            (record.DataItem as DataRowView).Row.ItemArray = dt.Rows[0].ItemArray;
        }

        /// <summary>
        /// Switches the thread culture to en-US while the command is built and executed, then
        /// restores the saved culture. Null or DBNull amounts are sent as 0.
        /// </summary>
        private void UpdateTax(DataRow dataRow)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            object chi_tieu = dataRow["chi_tieu"];
            object ds = dataRow["ds"];
            object ds_nt = dataRow["ds_nt"];
            object thue = dataRow["thue"];
            object thue_nt = dataRow["thue_nt"];
            object stt = dataRow["stt"];
            object ma_so = dataRow["ma_so"];

            if (ds == null || ds is DBNull)
                ds = 0;
            if (ds_nt == null || ds_nt is DBNull)
                ds_nt = 0;
            if (thue == null || thue is DBNull)
                thue = 0;
            if (thue_nt == null || thue_nt is DBNull)
                thue_nt = 0;

            string sql = @"UPDATE Ctthuetk1tt156 SET chi_tieu = @chi_tieu, ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt AND ma_so = @ma_so";
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.AddWithValue("@chi_tieu", Convert.ToString(chi_tieu));
            command.Parameters.AddWithValue("@ds", ds);
            command.Parameters.AddWithValue("@ds_nt", ds_nt);
            command.Parameters.AddWithValue("@thue", thue);
            command.Parameters.AddWithValue("@thue_nt", thue_nt);
            // The row key uses the end period and year from the last GenSql, together with the
            // row's stt and ma_so.
            command.Parameters.AddWithValue("@nam", Nam2);
            command.Parameters.AddWithValue("@ky", Ky2);
            command.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            command.Parameters.AddWithValue("@ma_so", Convert.ToString(ma_so));
            Debug.WriteLine(sql);
            SysObj.ExcuteNonQuery(command);

            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        /// <summary>
        /// Maps a kind value of "2" to false and anything else to true; null or DBNull gives false.
        /// ConvertBack returns "0" for null and the text otherwise.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        private class KindConvrter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return false;
                return value.ToString().Trim() != "2";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return "0";
                return value.ToString();
            }
        }

        /// <summary>
        /// Ctrl+A tags every record and Ctrl+U untags every record; Space alone toggles the tag of
        /// the active record.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                    SelectAll(true);
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                    SelectAll(false);
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None
                && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
                SelectEntry();
        }

        /// <summary>
        /// Builds the report dataset: table 0 is a copy of the dtInfo header row, table 1 is the
        /// grid view's rows. SysFunc.DSCopyWithFilter then adds grid data named "TableTT156". Table
        /// 1 is filtered to in_ck = 1 before preview.
        /// </summary>
        private void oBrowse_F7(Object sender, EventArgs e)
        {
            ReportManager preview = new ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            DataSet report = new DataSet();
            report.Tables.Add(dtInfo.Copy());
            report.Tables.Add(dtGlthuetk1tt156.DefaultView.ToTable());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref report, "TableTT156");
            report.Tables[1].DefaultView.RowFilter = "in_ck = 1";
            preview.Preview(report);
        }

        /// <summary>
        /// Commits the current edit and collects tagged rows. With no tags it only moves to the
        /// last record; otherwise it reloads through cmdQuery and activates the last record.
        /// </summary>
        private void oBrowse_F5(Object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            int cur = oBrowse.DataGrid.ActiveRecord.Index;
            DataRow[] drs = dtGlthuetk1tt156.Select("tag = true");
            if (!drs.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
            else
            {
                string recno = string.Empty;
                foreach (DataRow dr in drs)
                    recno = recno + "," + ((long)dr["recno"]).ToString("000");
                recno = recno.Substring(1);
                Debug.WriteLine(recno);

                DataSet ds = Sql.ExcuteReader(cmdQuery);
                if (dsGlthuetk1tt156 == null || ds == null)
                {
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                }
                else
                {
                    dsGlthuetk1tt156 = ds;
                    dtGlthuetk1tt156 = dsGlthuetk1tt156.Tables[0];
                    oBrowse.DataGrid.DataSource = dtGlthuetk1tt156.DefaultView;
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
        }

        /// <summary>
        /// A null or DBNull tag becomes false and a bool is inverted, so untagged rows need two
        /// presses to become tagged.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord)
                return;
            Cell cell = record.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }

        /// <summary>
        /// Writes the tag through the DataRowView and calls Update so each record commits its value
        /// to the row.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord record = oBrowse.DataGrid.Records[i] as DataRecord;
                (record.DataItem as DataRowView)["tag"] = tag;
                record.Update();
            }
        }

        #region Properties

        /// <summary>
        /// Caption text chosen by the current language, "V" for Vietnamese and anything else for
        /// English.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Ngoại tệ";
                return "Fc";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                return "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Không";
                return "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Có";
                return "Yes";
            }
        }

        #endregion region Properties

        #region Global functions

        /// <summary>
        /// Maps a quarter-end month to its quarter: March 1, June 2, September 3, December 4; any
        /// other month gives 0.
        /// </summary>
        public static int GetQui(DateTime ngay_ct2)
        {
            switch (ngay_ct2.Month)
            {
                case 3:
                    return 1;
                case 6:
                    return 2;
                case 9:
                    return 3;
                case 12:
                    return 4;
            }
            return 0;
        }

        /// <summary>
        /// For GLQTTTNTT156 and GLQTTTN1TT156 returns the dd-MM-yyyy date range. Otherwise it
        /// returns the quarter when the end date falls in a quarter-end month and the month when it
        /// does not; an end date in September gives quarter 3, one in May gives month 5.
        /// </summary>
        public static string Get_Ky_tinh_Thue(DateTime ngay_ct1, DateTime ngay_ct2)
        {
            int nam = ngay_ct2.Year;
            int quy = StartUp.GetQui(ngay_ct2);
            if (Mau_bc == "GLQTTTNTT156" || Mau_bc == "GLQTTTN1TT156")
                return string.Format("Kỳ tính thuế: từ ngày {1} đến ngày {2}", nam, ngay_ct1.ToString("dd-MM-yyyy"), ngay_ct2.ToString("dd-MM-yyyy"));
            else if (quy > 0)
                return string.Format("Kỳ tính thuế: quý {0} năm {1}", quy, nam);
            else
                return string.Format("Kỳ tính thuế: tháng {0} năm {1}", ngay_ct2.Month, nam);
        }

        /// <summary>
        /// English text with the same branch rules as Get_Ky_tinh_Thue; GenSql stores both in the
        /// header row.
        /// </summary>
        public static string Get_Ky_tinh_Thue2(DateTime ngay_ct1, DateTime ngay_ct2)
        {
            int nam = ngay_ct2.Year;
            int quy = StartUp.GetQui(ngay_ct2);
            if (Mau_bc == "GLQTTTNTT156" || Mau_bc == "GLQTTTN1TT156")
                return string.Format("Tax period: from {0} to {1}", ngay_ct1.ToString("dd-MM-yyyy"), ngay_ct2.ToString("dd-MM-yyyy"));
            else if (quy > 0)
                return string.Format("Tax period: quarter {0} year {1}", quy, nam);
            else
                return string.Format("Tax period: month {0} year {1}", ngay_ct2.Month, nam);
        }

        #endregion
    }
}
