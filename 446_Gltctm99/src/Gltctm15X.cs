/*
 * Hosts a multi-page report window: the txtMautt combo lists report pages, and choosing one
 * fetches that page's table into StartUp.dsGltctm15 through the page's stored procedure, binds its
 * group of XamDataGrids and shows only that group's GridLayout. The Loaded handler fills
 * StartUp.dgw, the list of grid groups that selection, viewing, saving and printing all walk.
 * Load() fetches every page not yet in the dataset and rebinds all groups, and it runs before
 * edit, save, export and print so those dialogs see all pages. Printing gathers the text rows of
 * several pages into StartUp.dtInfo and sends only the rows marked in_ck = 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LorlaNor;
using System.Windows.Media;
using System.Data;
using SmReport;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
namespace Gltctm99
{
    /// <summary>
    /// Interaction logic for Gltctm15X.xaml
    /// </summary>
    public partial class Gltctm15X : Form
    {
        #region Private attributes

        /// <summary>
        /// Resource objects looked up in the Loaded handler, which fills one with the language code
        /// and the other with the base currency code.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Created in a background dispatcher action queued by the Loaded handler; until then it is
        /// null and ViewTamplate returns without doing anything.
        /// </summary>
        private Gltctm15Mau mau = null;

        #endregion
        /// <summary>
        /// OnView does nothing while this is false.
        /// </summary>
        public bool loadCompeleted = false;
        public Gltctm15X()
        {
            InitializeComponent();
            // The handler is attached to the window, so single left clicks anywhere in the window
            // go through the drill-down check, and that check itself filters down to grid text
            // cells.
            this.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(grd_PreviewMouseLeftButtonDown));
        }


        #region Event

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            // The dialog gets the whole shared dataset and a FormType of "Xoa"; the title is
            // Vietnamese only when M_LAN is "V".
            Gltctm15Luu frm = new Gltctm15Luu();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Delete";
            else
                frm.Title = "Xoa";
            frm.FormType = "Xoa";
            frm.DataSource = StartUp.dsGltctm15;
            frm.ShowDialog();
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            // Fetches any page table that is still missing and rebinds every grid, so the edit
            // dialog receives the full dataset rather than only the pages opened so far.
            Load();
            Gltctm15Luu frm = new Gltctm15Luu();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Edit";
            else
                frm.Title = "Sua";
            frm.FormType = "Sua";
            frm.DataSource = StartUp.dsGltctm15;
            frm.ShowDialog();
        }

        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // neu e.Handled set = true trong handle DoubleClick -> Row ko dc Select  
                // neu ko select Row can phai double Click
                if (e.ClickCount > 1) return;
                // Only clicks on a grid's text, with drill-down type "1", lead to a drill-down;
                // any other click leaves the event untouched.
                if (!(e.Source is XamDataGrid)) return;
                if (BrowseHelper.DrillDownType != "1") return;
                String src = e.OriginalSource.GetType().ToString();
                if (src != "System.Windows.Controls.TextBlock") return;
                TextBlock imgSource = e.OriginalSource as TextBlock;
                var cvp = (CellValuePresenter)FindAncestor(imgSource);

                // Outer spaces and then outer commas are stripped from the cell text before it is
                // passed on, e.g. " 1,234, " becomes "1,234", and inner commas stay.
                BrowseHelper.DrillDownCode(e.Source as XamDataGrid, imgSource.Text.Trim().Trim(new Char[] { ',' }), cvp);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed drill-down never stops the mouse event.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Climbs the visual tree one parent at a time and returns the first CellValuePresenter, or
        /// the object itself if it is one, and returns null at the root.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject obj)
        {
            if (obj is CellValuePresenter) return obj;
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            if (parent == null) return null;
            return FindAncestor(parent);
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Load();
            // The export is queued at Background priority, so it runs after pending UI work such
            // as the rebinding done by Load().
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Gltctm15In.Export(null, 1, 29);
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        #endregion

        #region hàm quản lý sự kiện chung

        /// <summary>
        /// Shows template names in Vietnamese (chi_tieu) or the second language (chi_tieu2),
        /// depending on M_LAN.
        /// </summary>
        public void frmGltctm15X_Loaded(object sender, RoutedEventArgs e)
        {
            txtMautt.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "chi_tieu" : "chi_tieu2";
            txtMautt.ItemsSource = StartUp.TT99Gltctm.DefaultView;
            Voucher_Ma_nt0 = frmGltctm15X.FindResource("Voucher_Ma_nt0") as CodeValueBindingObject;
            Voucher_Lan0 = frmGltctm15X.FindResource("Voucher_Lan0") as CodeValueBindingObject;
            // Value holds whether the language is "V"; the currency resource always gets Value
            // true.
            Voucher_Lan0.Text = StartupBase.M_LAN;
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            Voucher_Ma_nt0.Text = StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Value = true;
            try
            {
                // The window title comes from loai_title_bc only when the command row has that
                // column; any error here is swallowed and the default title stays.
                DataRow row = StartUp.drCommandInfo;
                if (row != null && row.Table.Columns.Contains("loai_title_bc"))
                {
                    BrowseHelper.SetTitle(this, row["loai_title_bc"].ToString().Trim());
                }
            }
            catch (Exception)
            { }
            // This action is queued from the UI thread and runs only after this handler returns,
            // so StartUp.dgw is assigned before setting SelectedIndex raises
            // txtMautt_SelectionChanged, which walks that list.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                mau = new Gltctm15Mau();
                txtMautt.SelectedIndex = 0;
            }), System.Windows.Threading.DispatcherPriority.Background, null);
            // Each entry is one page's grids. The first grid's GridLayout ancestor name is matched
            // against the page name, and its Tag names the dataset table. In entries of more than
            // one grid, each grid later gets a chapter filter.
            List<XamDataGrid[]> dgw = new List<XamDataGrid[]>();
            dgw.Add(new XamDataGrid[] { CHUNG.dgvP01 });
            dgw.Add(new XamDataGrid[] { KQHDKD.dgvP02_1 });
            dgw.Add(new XamDataGrid[] { KQHDKD_2.dgvP02_2, KQHDKD_2.dgvP02_3, KQHDKD_2.dgvP02_4 });
            dgw.Add(new XamDataGrid[] { KQHDKD_3.dgvP02_5 });
            dgw.Add(new XamDataGrid[] { KQHDKD_4.dgvP02_6 });
            dgw.Add(new XamDataGrid[] { KQHDKD_5.dgvP02_7, KQHDKD_5.dgvP02_8 });
            dgw.Add(new XamDataGrid[] { KQHDKD_6.dgvP02_9 });
            dgw.Add(new XamDataGrid[] { KQHDKD_7.dgvP02_10, KQHDKD_7.dgvP02_11 });
            dgw.Add(new XamDataGrid[] { TSCDHH.dgvP03 });
            dgw.Add(new XamDataGrid[] { TSCDVH.dgvP05 });
            dgw.Add(new XamDataGrid[] { TSCDTTT.dgvP04 });
            dgw.Add(new XamDataGrid[] { KQHDKD_DD.dgvP02_10 });
            dgw.Add(new XamDataGrid[] { TSCDSH.dgvP03 });
            dgw.Add(new XamDataGrid[] { BDS.dgvP06 });
            dgw.Add(new XamDataGrid[] { CPXD.dgvP07 });
            dgw.Add(new XamDataGrid[] { NOTTT.dgvNOTTT_1, NOTTT.dgvNOTTT_2, NOTTT.dgvNOTTT_3, NOTTT.dgvNOTTT_4 });
            dgw.Add(new XamDataGrid[] { PTNB.dgvPTNB });
            dgw.Add(new XamDataGrid[] { DPPT.dgvDPPT });
            dgw.Add(new XamDataGrid[] { DTTC.dgvDTTC });
            dgw.Add(new XamDataGrid[] { DTTC_2.dgvDTTC2 });
            dgw.Add(new XamDataGrid[] { DTTC_3.dgvDTTC3 });
            dgw.Add(new XamDataGrid[] { CTVDT.dgvP12 });
            dgw.Add(new XamDataGrid[] { TRATRUOC.dgvTRATRUOC });
            dgw.Add(new XamDataGrid[] { TRATRUOC_2.dgvTRATRUOC2 });
            dgw.Add(new XamDataGrid[] { VONCSH.dgvVONCSH });
            dgw.Add(new XamDataGrid[] { PPCT.dgvPPCT, PPCT.dgvPPCT_2, PPCT.dgvPPCT_3, PPCT.dgvPPCT_4 });
            dgw.Add(new XamDataGrid[] { QUY.dgvQUY1 });
            dgw.Add(new XamDataGrid[] { QUY_2.dgvQUY2 });
            dgw.Add(new XamDataGrid[] { DTCP.dgvDTCP });
            dgw.Add(new XamDataGrid[] { TIENCK.dgvTIENCK });
            dgw.Add(new XamDataGrid[] { DGTC.dgvDGTC });
            StartUp.dgw = dgw;
        }

        /// <summary>
        /// StartUp.DeleteData runs before the save prompt. Passing a null sender makes OnSave ask
        /// before it saves.
        /// </summary>
        private void Gltctm15X_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StartUp.DeleteData();
            OnSave(null, null);
        }

        /// <summary>
        /// F2 and F7 act only with no modifier held. Refresh needs exactly Ctrl, so Ctrl+Shift+F5
        /// does nothing.
        /// </summary>
        private void Gltctm15X_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {

                switch (e.Key)
                {
                    case Key.F2:
                        ViewTamplate();
                        break;
                    case Key.F7:
                        OnPrint(null, null);
                        break;
                }
            }
            if ((Keyboard.Modifiers == ModifierKeys.Control))
            {
                switch (e.Key)
                {
                    case Key.F5:
                        btnRefresh_Click(null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the grid group whose GridLayout name equals the selected page, then the grid in it
        /// that holds keyboard focus, and shows that grid's active row through mau.View.
        /// </summary>
        private void ViewTamplate()
        {
            // Needs both the background-created mau and a selected page.
            if (mau == null || txtMautt.SelectedItem == null) return;
            string name = (txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim();

            BasicGridView frmView = null;
            foreach (XamDataGrid[] grd in StartUp.dgw)
            {
                var g = ControlFunction.GetParentControl2(grd[0], typeof(GridLayout)) as GridLayout;
                if (g.Name == name)
                {
                    frmView = GetView2(g);
                    break;
                }
            }
            // No grid in the page has focus, so there is no row to show.
            if (frmView == null) return;
            Record record = frmView.ActiveRecord;
            if (record != null && (record as DataRecord).DataItem != null) mau.View((record as DataRecord).DataItem as DataRowView, name);
        }

        /// <summary>
        /// Depth-first search that returns the first BasicGridView holding keyboard focus, going
        /// through Panel children in order and ContentControl content; it returns null for null
        /// input or content that is not a UIElement.
        /// </summary>
        private BasicGridView GetView2(System.Windows.UIElement item)
        {
            if (item is BasicGridView && item.IsKeyboardFocusWithin) return item as BasicGridView;
            if (item is Panel)
            {
                foreach (UIElement ctrl in (item as Panel).Children)
                {
                    BasicGridView tmp = GetView2(ctrl);
                    if (tmp != null) return tmp;
                }
            }
            if (item is System.Windows.Controls.ContentControl) return GetView2((item as System.Windows.Controls.ContentControl).Content as System.Windows.UIElement);
            return null;
        }

        #endregion
        #region mò file

        /// <summary>
        /// Binds one page's grids to its table. Every grid in the group shares the same
        /// DefaultView, and the chapter filters added in DataGrid_Loaded split the rows between
        /// them.
        /// </summary>
        public void Load(XamDataGrid[] item)
        {
            try
            {
                string page = item[0].Tag.ToString();
                // The VONCSH page builds its account columns at run time and is bound by
                // LoadPageVONCSH instead.
                if (page == "VONCSH")
                {
                    this.LoadPageVONCSH(item);
                    return;
                }
                DataTable dt = StartUp.dsGltctm15.Tables[page];
                // Marks all current rows unchanged, so edits made so far count as the table's
                // original state.
                dt.AcceptChanges();
                for (int i = 0; i < item.Length; i++)
                {
                    item[i].DataSource = dt.DefaultView;
                    item[i].Records[0].IsActive = true;
                }

                // Any exception, such as a missing table or an empty record list, goes only to
                // debug output and the grids stay as they were.
                this.LoadNoi_dung(page, dt);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Takes the kind 6 row out of the grids and shows it in the page's text box instead.
        /// </summary>
        private void LoadNoi_dung(string page, DataTable table)
        {
            // This filter is on the same DefaultView the grids were just bound to, so kind 6 rows
            // drop out of the grids.
            table.DefaultView.RowFilter = "kind <> 6";
            // A separate view sorted by kind is needed because FindRows searches on the sort key;
            // the grid's filtered view no longer holds these rows.
            DataRowView[] rs = new DataView(table) { Sort = "kind" }.FindRows(6);
            // With no kind 6 row, the text box keeps its earlier DataContext.
            if (rs == null || !rs.Any()) return;

            switch (page)
            {
                case "TSCDHH": KQHDKD_2.txtP03.DataContext = rs[0]; break;
                case "TSCDTTT": KQHDKD_3.txtP04.DataContext = rs[0]; break;
                case "TSCDVH": KQHDKD_4.txtP05.DataContext = rs[0]; break;
                case "CPXD": KQHDKD_6.txtP07.DataContext = rs[0]; break;
                case "DTTC": DTTC.txtDTTC.DataContext = rs[0]; break;
                case "CTVDT": BDS.txtP12.DataContext = rs[0]; break;
                case "DGTC": DGTC.txtDGTC.DataContext = rs[0]; break;
            }
        }

        /// <summary>
        /// Adds one money column to the VONCSH grid for each account whose "A"+tk column exists in
        /// the SQL table, then the total and fixed columns, then binds the table sorted by ma_so0.
        /// </summary>
        private void LoadPageVONCSH(XamDataGrid[] item)
        {
            #region Tạo cột động theo zoom mũi tên
            DataTable table_Sql = StartUp.dsGltctm15.Tables[item[0].Tag.ToString()];   // đổ dữ liệu được kết nối sql
            XamDataGrid grid = item[0];
            FieldCollection columns = grid.FieldLayouts[0].Fields;
            // The dataset's first table serves as the account list and is renamed Dmtk, the name
            // OnPrint later copies it under.
            DataTable table = StartUp.dsGltctm15.Tables[0];
            table.TableName = "Dmtk";
            // One shared editor style: money mask and format from M_Ip_Tien, the current culture,
            // a space prompt char, and read-only unless the trigger below applies.
            Style style = new Style(typeof(NumericTextBox));
            Setter setter = new Setter(XamMaskedEditor.MaskProperty, StartUp.M_Ip_Tien);
            Setter setter2 = new Setter(ValueEditor.FormatProperty, StartUp.M_Ip_Tien);
            Setter setter3 = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter setter4 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter setter5 = new Setter(ValueEditor.IsReadOnlyProperty, true);
            style.Setters.Add(setter);
            style.Setters.Add(setter2);
            style.Setters.Add(setter3);
            style.Setters.Add(setter4);
            style.Setters.Add(setter5);
            // Makes a cell editable only when its record's kind cell equals "4", so only those
            // rows accept typed amounts.
            DataTrigger add = new DataTrigger();
            var binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.Cells[kind].Value", new object[0]);
            Setter setter6 = new Setter();
            setter6.Property = ValueEditor.IsReadOnlyProperty;
            setter6.Value = false;
            add.Binding = binding;
            add.Value = "4";
            add.Setters.Add(setter6);
            style.Triggers.Add(add);
            string name = "";
            // The last row of the account table never becomes a column.
            for (int i = 0; i < table.Rows.Count - 1; i++)
            {
                DataRow dataRow = table.Rows[i];
                name = "A" + dataRow["tk"].ToString().Trim();
                // A column is added only once, and only if the query returned it; e.g. account 111
                // needs a column A111 in the SQL table.
                if (columns.Any(x => x.Name == name)) continue;
                if (!table_Sql.Columns.Contains(name)) continue;
                Field field = new Field(name);
                field.Label = ((StartupBase.M_LAN == "V") ? dataRow["ten_tk"].ToString().Trim() : dataRow["ten_tk2"].ToString().Trim());
                field.Settings.LabelTextAlignment = TextAlignment.Center;
                field.Tag = "M_IP_TIEN";
                field.Settings.EditorStyle = style;
                columns.Add(field);

            }
            // T_A, tk, in_ck and ket_xuat are added to the table too when it lacks them, so the
            // new grid fields always have a bound column.
            name = "T_A";
            if (!columns.Any(x => x.Name == name))
            {
                if (!table_Sql.Columns.Contains(name)) table_Sql.Columns.Add(name);
                Field field = new Field(name);
                field.Label = ((StartupBase.M_LAN == "V") ? "Tổng cộng" : "Total");
                field.Settings.LabelTextAlignment = TextAlignment.Center;
                field.Tag = "M_IP_TIEN";
                field.Settings.EditorStyle = style;
                columns.Add(field);
            }
            name = "tk";
            if (!columns.Any(x => x.Name == name))
            {
                if (!table_Sql.Columns.Contains(name)) table_Sql.Columns.Add(name);
                Field field = new Field(name);
                field.Label = ((StartupBase.M_LAN == "V") ? "Tk" : "Account");
                field.Settings.LabelTextAlignment = TextAlignment.Left;
                field.Settings.AllowEdit = false;
                columns.Add(field);
            }
            else
            {
                // On later calls the existing field is removed and added back, which moves it to
                // the end, after any newly added account columns.
                var field = columns["tk"];
                columns.Remove(field);
                columns.Add(field);
            }
            name = "in_ck";
            if (!columns.Any(x => x.Name == name))
            {
                if (!table_Sql.Columns.Contains(name)) table_Sql.Columns.Add(name);
                Field field = new Field(name);
                field.Label = ((StartupBase.M_LAN == "V") ? "In/Không in" : "Print/Not print");
                field.Settings.LabelTextAlignment = TextAlignment.Left;
                field.Settings.AllowEdit = false;
                columns.Add(field);
            }
            else
            {
                var field = columns["in_ck"];
                columns.Remove(field);
                columns.Add(field);
            }
            name = "ket_xuat";
            if (!columns.Any(x => x.Name == name))
            {
                if (!table_Sql.Columns.Contains(name)) table_Sql.Columns.Add(name);
                Field field = new Field(name);
                field.Label = ((StartupBase.M_LAN == "V") ? "Kết xuất" : "Export");
                field.Settings.LabelTextAlignment = TextAlignment.Left;
                field.Settings.AllowEdit = false;
                columns.Add(field);
            }
            else
            {
                var field = columns["ket_xuat"];
                columns.Remove(field);
                columns.Add(field);
            }
            // Rows follow ma_so0 order whatever order the query returned them in.
            table_Sql.DefaultView.Sort = "ma_so0";
            grid.DataSource = table_Sql.DefaultView;
            #endregion
        }

        #endregion
        #region save and close form

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // A null sender, as from Closing, asks first with Yes as the default; toolbar calls
            // carry a sender and save without asking.
            if (sender == null && ExMessageBox.Show(1122, "Có muốn lưu dữ liệu không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
                return;
            // Loads every page first, so the save dialog gets all tables.
            Load();
            Gltctm15Luu frm = new Gltctm15Luu();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Saved list";
            frm.DataSource = StartUp.dsGltctm15;
            frm.ShowDialog();
        }

        private void OnView(object sender, RoutedEventArgs e)
        {
            if (!loadCompeleted) return;
            ViewTamplate();
        }

        /// <summary>
        /// Fetches each template page's table once and caches it in the dataset; pages already
        /// present are skipped, so repeat calls only rebind grids.
        /// </summary>
        private void Load()
        {
            foreach (DataRowView item in txtMautt.ItemsSource)
            {
                string page = item["page"].ToString().Trim();
                if (StartUp.dsGltctm15.Tables.Contains(page)) continue;
                StartUp._cmdGetData.CommandText = item["procedure"].ToString();
                StartUp._cmdGetData.Parameters["@Page"].Value = page;
                DataSet data = Sql.ExcuteReader(StartUp._cmdGetData);
                var t = data.Tables[0];
                // The table is detached from the result DataSet first, because a DataTable can
                // belong to only one DataSet and Add would throw otherwise.
                data.Tables.Remove(t);
                t.TableName = page;
                StartUp.dsGltctm15.Tables.Add(t);
            }
            // Every group is rebound, including VONCSH, which also names the Dmtk table that
            // printing needs.
            foreach (XamDataGrid[] grd in StartUp.dgw)
            {
                GridLayout g = ControlFunction.GetParentControl2(grd[0], typeof(GridLayout)) as GridLayout;
                Load(grd);
            }
        }

        /// <summary>
        /// Fills the text fields of dtInfo row 0 from chosen rows of several pages, copies dtInfo
        /// into the dataset as tblInfo, and prints a dataset of only the rows marked in_ck = 1.
        /// </summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            Load();
            //cập nhật nội dung cho phần 03, 04, 05
            DataTable nd = StartUp.dsGltctm15.Tables["TSCDHH"].Clone();
            StartUp.dsGltctm15.Tables["TSCDHH"].Select("kind = 3").CopyToDataTable(nd, LoadOption.PreserveChanges);
            string content = "";
            // Blank noi_dung values are skipped and the others are kept untrimmed, each followed
            // by a newline; e.g. "A", " ", "B" give "A", newline, "B", newline.
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung03"] = content;

            nd = StartUp.dsGltctm15.Tables["TSCDTTT"].Clone();
            StartUp.dsGltctm15.Tables["TSCDTTT"].Select("kind = 3").CopyToDataTable(nd, LoadOption.PreserveChanges);
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung05"] = content;

            nd = StartUp.dsGltctm15.Tables["TSCDVH"].Clone();
            StartUp.dsGltctm15.Tables["TSCDVH"].Select("kind = 3").CopyToDataTable(nd, LoadOption.PreserveChanges);
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung04"] = content;
            //cập nhật nội dung 08
            nd = StartUp.dsGltctm15.Tables["NOTTT"].Clone();

            StartUp.dsGltctm15.Tables["NOTTT"].Select("kind = 4").CopyToDataTable(nd, LoadOption.PreserveChanges);
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung08"] = content;
            //cập nhật nd 06
            nd = StartUp.dsGltctm15.Tables["BDS"].Clone();

            StartUp.dsGltctm15.Tables["BDS"].Select("kind = 4").CopyToDataTable(nd, LoadOption.PreserveChanges);
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung06"] = content;
            //cập nhật 07
            nd = StartUp.dsGltctm15.Tables["CPXD"].Clone();

            StartUp.dsGltctm15.Tables["CPXD"].Select("kind = 4").CopyToDataTable(nd, LoadOption.PreserveChanges);
            // Some sections keep only the first matching row's noi_dung and use "" when none
            // match.
            StartUp.dtInfo.Rows[0]["noi_dung07"] = nd.Rows.Count == 0 ? "" : nd.Rows[0]["noi_dung"].ToString();

            //cập nhật 11
            nd = StartUp.dsGltctm15.Tables["DTTC"].Clone();

            StartUp.dsGltctm15.Tables["DTTC"].Select("kind = 2").CopyToDataTable(nd, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung11"] = nd.Rows.Count == 0 ? "" : nd.Rows[0]["noi_dung"].ToString();
            //cập nhật nói_dung 16
            nd = StartUp.dsGltctm15.Tables["QUY"].Clone();
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung16"] = content;

            //cập nhật nói_dung 12
            nd = StartUp.dsGltctm15.Tables["CTVDT"].Clone();

            StartUp.dsGltctm15.Tables["CTVDT"].Select("kind = 3").CopyToDataTable(nd, LoadOption.PreserveChanges);
            content = "";
            foreach (DataRow item in nd.Rows)
            {
                if (!string.IsNullOrEmpty(item["noi_dung"].ToString().Trim()))
                    content += item["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung12"] = content;

            //cập nhật 18
            nd = StartUp.dsGltctm15.Tables["TIENCK"].Clone();

            StartUp.dsGltctm15.Tables["TIENCK"].Select("kind = 3").CopyToDataTable(nd, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung18"] = nd.Rows.Count == 0 ? "" : nd.Rows[0]["noi_dung"].ToString();

            //cập nhật 19
            nd = StartUp.dsGltctm15.Tables["DGTC"].Clone();

            StartUp.dsGltctm15.Tables["DGTC"].Select("kind = 2").CopyToDataTable(nd, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung19"] = nd.Rows.Count == 0 ? "" : nd.Rows[0]["noi_dung"].ToString();

            StartUp.AddHtmlField(StartUp.dsGltctm15);
            //cập nhật ds
            if (StartUp.dsGltctm15.Tables.Contains("tblInfo"))
                StartUp.dsGltctm15.Tables.Remove("tblInfo");
            if (!StartUp.dsGltctm15.Tables.Contains("tblInfo"))
            {
                DataTable t = StartUp.dtInfo.Copy();
                StartUp.dsGltctm15.Tables.Add(t);
            }

            Gltctm15In frm = new Gltctm15In();
            if (StartupBase.M_LAN != "V")
                frm.Title = "Report form list";

            // tblInfo and Dmtk are copied whole and first; every other table is cut down to its
            // printable rows.
            DataSet dss = new DataSet();
            //lấy ds từ ... vòng for
            dss.Tables.Add(StartUp.dsGltctm15.Tables["tblInfo"].Copy());
            dss.Tables.Add(StartUp.dsGltctm15.Tables["Dmtk"].Copy());
            for (int i = 0; i < StartUp.dsGltctm15.Tables.Count; i++)
            {
                if (StartUp.dsGltctm15.Tables[i].TableName.Trim() != "tblInfo"
                    && StartUp.dsGltctm15.Tables[i].TableName.Trim() != "Dmtk")
                {
                    string tbl = StartUp.dsGltctm15.Tables[i].TableName.Trim();
                    StartUp.dsGltctm15.Tables[tbl].AcceptChanges();
                    DataTable tt = StartUp.dsGltctm15.Tables[tbl].Clone();
                    // Each of these tables needs an in_ck column, since Select throws on a filter
                    // naming a missing column.
                    var arr = StartUp.dsGltctm15.Tables[tbl].Select("in_ck = 1");
                    // CopyToDataTable without a target throws on an empty sequence, so a table
                    // with no printable row falls back to the empty clone and keeps its schema and
                    // name.
                    if (arr.Any()) tt = arr.CopyToDataTable();
                    tt.TableName = tbl;
                    dss.Tables.Add(tt);
                }
            }
            frm.DsPrint = dss;
            frm.ShowDialog();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region sự kiện grid

        /// <summary>
        /// Sets up each grid once: bold rows follow their data, and multi-grid pages get their
        /// chapter filters.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            // Reapplied whenever the visible records change, because only records in view have a
            // presenter; FromRecord returns null for the rest and those are skipped.
            grid.RecordsInViewChanged += delegate
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    if (grid.Records[i] is DataRecord)
                    {
                        DataRecord rd = grid.Records[i] as DataRecord;
                        RecordPresenter rp = RecordPresenter.FromRecord(rd);
                        // Bold is set only when the bold column's text is exactly "1"; any other
                        // value resets the row to normal weight.
                        if (rp != null && rd.RecordType == RecordType.DataRecord)
                            if ((rd.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                rp.FontWeight = FontWeights.Bold;
                            else rp.FontWeight = FontWeights.Normal;
                    }
                }
            };

            // Grid i of a group shows only chapter i + 1; e.g. in the NOTTT group the four grids
            // show chapters 1 to 4. The handler then unsubscribes itself, so a later Loaded of the
            // same grid adds no second delegate.
            foreach (XamDataGrid[] item in StartUp.dgw)
            {
                if (item.Length > 1)
                {
                    for (int i = 0; i < item.Length; i++)
                    {
                        RecordFilter rf = new RecordFilter();
                        rf.FieldName = "chapter";
                        rf.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, i + 1));
                        item[i].FieldLayouts[0].RecordFilters.Add(rf);
                    }
                }
            }

            //sự kiện loaed sẽ ko xảy ra nữa
            grid.Loaded -= DataGrid_Loaded;
        }

        #endregion

        #region sự kiện toolbar

        private void btnCalculator_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("calc.exe");
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Asks first with No as the default, since a refresh discards values typed by hand;
            // only the selected page is refreshed.
            if (ExMessageBox.Show(1123, "Các dữ liệu nhập tay sẽ khôi phục về trạng thái ban đầu, có tiếp tục làm mới không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            StartUp.Refresh((txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim());

        }

        /// <summary>
        /// Fetches the selected page's table only if it is not cached, then binds that page's grids
        /// and collapses every other page's layout.
        /// </summary>
        private void txtMautt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtMautt.SelectedItem == null) return;
            string page = (txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim();
            if (!StartUp.dsGltctm15.Tables.Contains(page))
            {
                StartUp._cmdGetData.CommandText = (txtMautt.SelectedItem as DataRowView)["procedure"].ToString();
                StartUp._cmdGetData.Parameters["@Page"].Value = (txtMautt.SelectedItem as DataRowView)["page"].ToString(); ;
                DataSet data = Sql.ExcuteReader(StartUp._cmdGetData);
                var t = data.Tables[0];
                data.Tables.Remove(t);
                t.TableName = page;
                StartUp.dsGltctm15.Tables.Add(t);
            }
            // Only the matching group is rebound here; the others keep their earlier binding until
            // Load() runs.
            foreach (XamDataGrid[] grd in StartUp.dgw)
            {
                var g = ControlFunction.GetParentControl2(grd[0], typeof(GridLayout)) as GridLayout;
                if (g.Name == page)
                {
                    this.Load(grd);
                    g.Visibility = Visibility.Visible;
                }
                else
                {
                    g.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region filter window controller

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The filter window is shown and hidden rather than recreated, so its state carries
            // over between uses.
            StartUp.loc.IsFirstLoad = false;
            StartUp.loc.Visibility = Visibility.Visible;
            StartUp.loc.txtNgay_ct1.Focus();
            // Cancelling the close and collapsing the window keeps the same StartUp.loc instance
            // usable for the next click.
            StartUp.loc.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                StartUp.loc.Visibility = Visibility.Collapsed;
            };

        }
        #endregion
    }
}
