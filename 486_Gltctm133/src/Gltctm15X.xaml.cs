/*
 * A WPF window for editing a set of report pages, each backed by a DataTable in
 * StartUp.dsGltctm133 and shown in the XamDataGrid arrays listed in StartUp.dgw. Picking an entry
 * in txtMautt fetches that page's table once through StartUp._cmdGetData, binds it to its grids
 * and hides every other page's GridLayout; the VONCSH page also gets one column per account from
 * the first table of the dataset. Record-activation handlers point side text boxes at the active
 * row, and some remember the row in _dr fields so TextChanged handlers can copy typed text back to
 * the row with the same ma_so. Save, edit, print and export call Load() first so every page table
 * exists and is bound; print then builds a separate DataSet in LoadDs holding only rows flagged
 * in_ck = 1, renamed account columns and header tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using SmErrorLib;
using LorlaNor;

namespace Gltctm133
{
    /// <summary>
    /// Interaction logic for Gltctm15X.xaml
    /// </summary>
    public partial class Gltctm15X : Form
    {
        #region Includes
        #endregion Includes
        #region Contructor
        /// <summary>
        /// Hooks left-button presses at window level, so drill-down works on whichever grid is
        /// clicked, then publishes the page grid list through StartUp.dgw, which ViewTamplate,
        /// Load, txtMautt_SelectionChanged and DataGrid_Loaded all iterate.
        /// </summary>
        public Gltctm15X()
        {
            InitializeComponent();
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(grd_PreviewMouseLeftButtonDown));
            // Each inner array is one page: item[0].Tag names the page table read in Load, and the
            // Name of item[0]'s parent GridLayout is compared with the "page" value of the
            // txtMautt row. An entry may hold several grids, which DataGrid_Loaded splits by
            // chapter, but every entry built here holds one grid.
            var all = new List<XamDataGrid[]>
                          {
                              new[] { dgvCHUNG },
                              new[] { dgvKQHDKD },
                              new[] { dgvKQHDKD_2 },
                              new[] { dgvKQHDKD_3 },
                              new[] { dgvKQHDKD_6 },
                              new[] { dgvTSCDTTT },
                              new[] { dgvBDS },
                              new[] { dgvKQHDKD_7 },
                              new[] { dgvCPXD },
                              new[] { dgvDTTC },
                              new[] { dgvDPPT },
                              new[] { dgvNOTTT },
                              new[] { dgvTRATRUOC },
                              new[] { dgvVONCSH },
                              new[] { dgvQUY_22 },
                              new[] { dgvDTCP },
                              new[] { dgvTIENCK },
                              new[] { dgvDGTC }
                          };
            StartUp.dgw = all;
        }

        /// <summary>
        /// Only a single click whose source is a XamDataGrid and whose original target is a
        /// TextBlock starts a drill-down, and only while BrowseHelper.DrillDownType is "1"; double
        /// clicks pass through untouched.
        /// </summary>
        void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount > 1) return;
                if (!(e.Source is XamDataGrid)) return;
                if (BrowseHelper.DrillDownType != "1") return;
                string clsName = e.OriginalSource.GetType().ToString();
                // The type name is compared exactly, so a class derived from TextBlock does not
                // qualify.
                if (clsName != "System.Windows.Controls.TextBlock") return;
                var textBlock = e.OriginalSource as System.Windows.Controls.TextBlock;
                // FindAncestor walks up from the TextBlock to the enclosing CellValuePresenter, or
                // yields null when there is none. The cell text is trimmed of spaces and then of
                // leading and trailing commas before it is passed on.
                var cellPresenter = (CellValuePresenter)FindAncestor(textBlock);
                BrowseHelper.DrillDownCode(e.Source as XamDataGrid, textBlock.Text.Trim().Trim(','), cellPresenter);
            }
            catch (Exception ex)
            {
                // Any failure during drill-down is logged here and is not rethrown into the mouse
                // event.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion Contructor

        #region Membership(Field)
        /// <summary>
        /// Created on the dispatcher after the window loads; until then ViewTamplate returns
        /// without doing anything.
        /// </summary>
        private Gltctm15Mau mau;
        private CodeValueBindingObject Voucher_Ma_nt0;
        private CodeValueBindingObject Voucher_Lan0;
        private DataRecord _dr28 = null;
        /// <summary>
        /// _dr2, _dr8, _dr15 and _dr16 hold the last activated record that txtP02, txtP14,
        /// txtVONCSH and txtQUY_2 write back to, looked up by ma_so in KQHDKD, NOTTT, VONCSH and
        /// QUY_2 respectively.
        /// </summary>
        private DataRecord _dr2 = null;
        private DataRecord _dr8 = null;
        private DataRecord _dr16 = null;
        private DataRecord _dr15 = null;
        #endregion Membership(Field)

        #region Events
        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }
        /// <summary>
        /// Load() runs first so every page table exists in the dataset; the export is then queued
        /// at Background priority, so it runs after dispatcher work of higher priority, such as
        /// binding updates, has been processed.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Load();
            this.Dispatcher.BeginInvoke(new Action(delegate
                                                       {
                                                           Gltctm15In.Export(null, 1, 18);
                                                       }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Picks the display column of the page list by language: chi_tieu when M_LAN is "V",
        /// chi_tieu2 otherwise.
        /// </summary>
        public void frmGltctm15X_Loaded(object sender, RoutedEventArgs e)
        {
            txtMautt.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "chi_tieu" : "chi_tieu2";
            txtMautt.ItemsSource = StartUp.TT133Gltctm.DefaultView;

            Voucher_Ma_nt0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Ma_nt0");
            Voucher_Lan0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Lan0");
            // Voucher_Lan0.Value is true only for language "V"; Voucher_Ma_nt0 always gets Value
            // true and the M_ma_nt0 text.
            Voucher_Lan0.Text = StartupBase.M_LAN;
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            Voucher_Ma_nt0.Text = StartUp.M_ma_nt0;
            Voucher_Ma_nt0.Value = true;

            base.LanguageProvider.Language = StartupBase.M_LAN;

            // The title is set only when the command row exists and has a loai_title_bc column;
            // any failure here is swallowed so loading continues with the default title.
            try
            {
                DataRow drCommandInfo = StartUp.drCommandInfo;
                if (drCommandInfo != null && drCommandInfo.Table.Columns.Contains("loai_title_bc"))
                    BrowseHelper.SetTitle(this, drCommandInfo["loai_title_bc"].ToString().Trim());
            }
            catch (Exception)
            {
            }
            var dataView = ((DataView)txtMautt.ItemsSource);
            // The thread only queues work back onto the UI dispatcher at Background priority, so
            // the work runs after the window has finished its higher-priority loading. mau is
            // created before SelectedIndex is set because setting it raises
            // txtMautt_SelectionChanged, which loads and shows the first page.
            var thread = new Thread(x =>
            {
                base.Dispatcher.BeginInvoke(new Action(delegate
                {
                    mau = new Gltctm15Mau();
                    txtMautt.SelectedIndex = 0;

                    ChangeLanguage(StartupBase.M_LAN, tb);
                }), System.Windows.Threading.DispatcherPriority.Background);
            });
            thread.Start();
        }

        /// <summary>
        /// DeleteData runs first; passing a null sender makes OnSave ask for confirmation, and
        /// answering No skips saving but does not cancel the close.
        /// </summary>
        void Gltctm15X_Closing(object sender, CancelEventArgs e)
        {
            StartUp.DeleteData();
            OnSave(null, null);
        }

        /// <summary>
        /// Each RecordActivated handler binds its text box to the DataRowView behind the newly
        /// active record, so the text box reads and edits that row directly. The early return
        /// covers a grid with no active record.
        /// </summary>
        void dgvCHUNG_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP01.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        /// <summary>
        /// Also called with null event args from dgvKQHDKD_GotFocus; only sender is used. Four text
        /// boxes share the same row, and _dr2 keeps the record for txtP02_TextChanged.
        /// </summary>
        void dgvP02_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP02.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            txtP03.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            txtP04.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            txtP08.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;

            _dr2 = (((Record)(sender as BasicGridView).ActiveRecord) as DataRecord);
        }

        void dgvKQHDKD_6_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP11.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        void dgvBDS_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP12.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        void dgvDTTC_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtDTTC.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        /// <summary>
        /// Also called on keyboard focus by dgvNOTTT_GotKeyboardFocus; _dr8 keeps the record for
        /// txtP14_TextChanged.
        /// </summary>
        void dgvNOTTT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP14.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            _dr8 = (((Record)(sender as BasicGridView).ActiveRecord) as DataRecord);
        }

        /// <summary>
        /// _dr15 keeps the record for txtVONCSH_TextChanged.
        /// </summary>
        void dgvVONCSH_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtVONCSH.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            _dr15 = (((Record) (sender as BasicGridView).ActiveRecord) as DataRecord);

        }

        /// <summary>
        /// Also called from dgvQUY_21_GotFocus; _dr16 keeps the record for txtQUY_2_TextChanged.
        /// </summary>
        void dgvQUY_2_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txt26.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            _dr16 = (((Record)(sender as BasicGridView).ActiveRecord) as DataRecord);
        }

        void dgvDTCP_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtDTCP.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        void dgvTIENCK_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtTIENCK.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
            _dr28 = (((Record)(sender as BasicGridView).ActiveRecord) as DataRecord);
        }

        void Gltctm15X_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Shortcuts fire only with no modifier held: F2 opens the template view and F7 prints;
            // Ctrl+F2 or Shift+F7 do nothing here.
            if (Keyboard.Modifiers == ModifierKeys.None)
                switch (e.Key)
                {
                    case Key.F2:
                        this.ViewTamplate();
                        break;
                    case Key.F7:
                        OnPrint(null, null);
                        break;
                }
        }
        /// <summary>
        /// Opens the template viewer for the active row of the focused grid on the selected page.
        /// The page key from txtMautt selects the GridLayout with the same Name; within it GetView2
        /// finds the grid that holds keyboard focus. When no grid on that page has focus, or it has
        /// no active row, nothing is shown.
        /// </summary>
        private void ViewTamplate()
        {
            if (mau == null || txtMautt.SelectedItem == null) return;
            var view = (txtMautt.SelectedItem as System.Data.DataRowView)["page"].ToString().Trim();
            BasicGridView dgv = null;
            foreach (var item in StartUp.dgw)
            {
                var grd = ControlFunction.GetParentControl2(item[0], typeof(GridLayout)) as GridLayout;
                // A page whose grid has no GridLayout parent yields null here, so every grid is
                // expected to sit inside a GridLayout.
                if (grd.Name == view)
                {
                    dgv = GetView2(grd);
                    break;
                }
            }
            if (dgv == null) return;
            var recordActive = dgv.ActiveRecord;
            if (recordActive == null || (recordActive as DataRecord).DataItem == null) return;
            mau.View((recordActive as DataRecord).DataItem as DataRowView, view);
        }

        /// <summary>
        /// Depth-first search for the first BasicGridView that contains keyboard focus, descending
        /// through Panel children and ContentControl content only; other containers are not
        /// entered. A null Content makes the recursive call return null, because none of the type
        /// tests match.
        /// </summary>
        private BasicGridView GetView2(UIElement item)
        {
            if (item is BasicGridView && item.IsKeyboardFocusWithin) return item as BasicGridView;
            if (item is Panel)
            {
                BasicGridView _;
                foreach (UIElement it in (item as Panel).Children)
                {
                    _ = GetView2(it);
                    if (_ != null) return _;
                }
            }
            if (item is ContentControl) return GetView2((item as ContentControl).Content as UIElement);
            return null;
        }

        /// <summary>
        /// Binds every grid of a page to the DefaultView of the table named by item[0].Tag and
        /// makes the first record active, which raises the activation handlers that fill the side
        /// text boxes. VONCSH takes its own path because it needs generated columns. If the table
        /// is missing or empty, the resulting exception is only written to debug output and
        /// LoadNoi_dung is skipped.
        /// </summary>
        public void Load(XamDataGrid[] item)
        {
            try
            {
                var page = item[0].Tag.ToString();
                if (page == "VONCSH")
                {
                    LoadPageVONCSH(item);
                    return;
                }
                var table = StartUp.dsGltctm133.Tables[page];
                for (int i = 0; i < item.Length; i++)
                {
                    item[i].DataSource = table.DefaultView;
                    item[i].Records[0].IsActive = true;
                }
                LoadNoi_dung(page, table);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Rows of kind 6 hold free text rather than grid lines: the filter on DefaultView hides
        /// them from the grids, and the first kind-6 row is bound to the page's text box instead.
        /// FindRows needs a sorted view, hence the separate DataView sorted on kind. Example: a
        /// table with kinds 1, 2 and 6 shows the kind 1 and 2 rows, and for page "DTTC" txtDTTC
        /// edits the kind-6 row. Pages not listed still get the filter.
        /// </summary>
        private void LoadNoi_dung(string page, DataTable table)
        {
            table.DefaultView.RowFilter = "kind <> 6";
            var tableKind6 = new DataView(table) {Sort = "kind"}.FindRows(6);
            // FindRows returns an empty array when no kind-6 row exists, so the page then keeps
            // its current text box binding.
            if (tableKind6 == null || !tableKind6.Any()) return;
            switch (page)
            {
                case "TSCDHH":
                    this.txtP03.DataContext = tableKind6[0];
                    break;
                case "KQHDKD_6":
                    this.txtP04.DataContext = tableKind6[0];
                    break;
                case "DTTC":
                    this.txtDTTC.DataContext = tableKind6[0];
                    break;
                case "CTVDT":
                    this.txtP12.DataContext = tableKind6[0];
                    break;
                case "DGTC":
                    this.txtDGTC.DataContext = tableKind6[0];
                    break;
            }
        }

        /// <summary>
        /// Builds the same generated VONCSH columns as LoadPageVONCSH, but every account column is
        /// read-only through AllowEdit = false, there is no kind-based trigger, and the view is not
        /// sorted.
        /// </summary>
        private void LoadPageVONCSH2(XamDataGrid[] item)
        {
            Debug.WriteLine("LoadPageVONCSH");
            var table = StartUp.dsGltctm133.Tables[item[0].Tag.ToString()];
            var grd = item[0];
            var fs = grd.FieldLayouts[0].Fields;
            var dmtk = StartUp.dsGltctm133.Tables[0];
            dmtk.TableName = "Dmtk";

            var st = new Style { TargetType = typeof(NumericTextBox) };
            var mask = new Setter(XamMaskedEditor.MaskProperty, StartUp.M_Ip_Tien);
            var format = new Setter(ValueEditor.FormatProperty, StartUp.M_Ip_Tien);
            var formatProvider = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            var promptChar = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            st.Setters.Add(mask);
            st.Setters.Add(format);
            st.Setters.Add(formatProvider);
            st.Setters.Add(promptChar);
            var name = "";
            for (var i = 0; i < dmtk.Rows.Count - 1; i++)
            {
                var row = dmtk.Rows[i];

                name = "A" + row["tk"].ToString().Trim();
                if (fs.Any(x => x.Name == name)) continue;

                if (!table.Columns.Contains(name)) continue;
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? row["ten_tk"].ToString().Trim() : row["ten_tk2"].ToString().Trim()),
                    Settings = { LabelTextAlignment = System.Windows.TextAlignment.Center, AllowEdit = false, EditorStyle = st },
                    Tag = "M_IP_TIEN",
                };
                fs.Add(field);
            }

            name = "T_A";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Tổng cộng" : "Total"),
                    Settings = { LabelTextAlignment = System.Windows.TextAlignment.Center, AllowEdit = false, EditorStyle = st },
                    Tag = "M_IP_TIEN",
                };
                fs.Add(field);
            }

            name = "tk";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Tk" : "Account"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["tk"];
                fs.Remove(field);
                fs.Add(field);
            }
            name = "in_ck";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "In/Không in" : "Print/Not print"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["in_ck"];
                fs.Remove(field);
                fs.Add(field);
            }

            name = "ket_xuat";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Kết xuất" : "Export"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["ket_xuat"];
                fs.Remove(field);
                fs.Add(field);
            }
            item[0].DataSource = table.DefaultView;
        }

        /// <summary>
        /// Adds grid fields for the VONCSH page: one numeric column per account found in the
        /// account table, then T_A, tk, in_ck and ket_xuat. Existing fields are never added twice,
        /// so calling this on every page switch is idempotent apart from reordering. It does not
        /// activate a record or apply the kind-6 filter of LoadNoi_dung.
        /// </summary>
        private void LoadPageVONCSH(XamDataGrid[] item)
        {
            var table = StartUp.dsGltctm133.Tables[item[0].Tag.ToString()];
            var grd = item[0];
            var fs = grd.FieldLayouts[0].Fields;
            var dmtk = StartUp.dsGltctm133.Tables[0];
            // The first table of the dataset is treated as the account list and renamed "Dmtk";
            // LoadDs later finds it under that name.
            dmtk.TableName = "Dmtk";

            // Editor style for the account columns: the M_Ip_Tien mask and format, the current
            // thread culture, a blank prompt character, and read-only by default.
            var st = new Style { TargetType = typeof(NumericTextBox) };
            var mask = new Setter(XamMaskedEditor.MaskProperty, StartUp.M_Ip_Tien);
            var format = new Setter(ValueEditor.FormatProperty, StartUp.M_Ip_Tien);
            var formatProvider = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            var promptChar = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            var isReadOnly = new Setter(ValueEditor.IsReadOnlyProperty, true);
            st.Setters.Add(mask);
            st.Setters.Add(format);
            st.Setters.Add(formatProvider);
            st.Setters.Add(promptChar);
            st.Setters.Add(isReadOnly);

            // The trigger reads the kind cell of the cell's own record and lifts read-only when it
            // matches "4", so only kind-4 rows can be edited in the account columns.
            var trigger = new DataTrigger();
            trigger.Binding = new System.Windows.Data.Binding
            {
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1),
                Path = new PropertyPath("Record.Cells[kind].Value")
            };
            var setter = new Setter();
            setter.Property = ValueEditor.IsReadOnlyProperty;
            setter.Value = false;
            trigger.Value = "4";
            trigger.Setters.Add(setter);
            st.Triggers.Add(trigger);


            var name = "";
            // Walks every account row except the last one. Each column is named "A" plus the
            // trimmed tk, for example tk "111" gives "A111", and is added only when the page table
            // has that column and no field of that name exists yet. The header is ten_tk for
            // language "V" and ten_tk2 otherwise.
            for (var i = 0; i < dmtk.Rows.Count - 1; i++)
            {
                var row = dmtk.Rows[i];

                name = "A" + row["tk"].ToString().Trim();
                if (fs.Any(x => x.Name == name)) continue;

                if (!table.Columns.Contains(name)) continue;
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? row["ten_tk"].ToString().Trim() : row["ten_tk2"].ToString().Trim()),
                    Settings = { LabelTextAlignment = System.Windows.TextAlignment.Center, EditorStyle = st },
                    Tag = "M_IP_TIEN"
                };
                fs.Add(field);
            }

            name = "T_A";
            // T_A is added to the table as a string column if absent and shown read-only with the
            // numeric style; an existing T_A field is left where it is.
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Tổng cộng" : "Total"),
                    Settings = { LabelTextAlignment = System.Windows.TextAlignment.Center, AllowEdit = false, EditorStyle = st },
                    Tag = "M_IP_TIEN"
                };
                fs.Add(field);
            }

            name = "tk";
            // When tk already exists it is removed and re-added, which moves it to the end, after
            // any account fields added on this call; in_ck and ket_xuat below are moved the same
            // way, so these three always close the field list in this order.
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Tk" : "Account"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["tk"];
                fs.Remove(field);
                fs.Add(field);
            }
            name = "in_ck";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "In/Không in" : "Print/Not print"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["in_ck"];
                fs.Remove(field);
                fs.Add(field);
            }

            name = "ket_xuat";
            if (!fs.Any(x => x.Name == name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                var field = new Field(name)
                {
                    Label = (JalroTra.StartupBase.M_LAN == "V" ? "Kết xuất" : "Export"),
                    Settings =
                        {
                            LabelTextAlignment = System.Windows.TextAlignment.Left,
                            AllowEdit = false
                        }
                };
                fs.Add(field);
            }
            else
            {
                var field = fs["ket_xuat"];
                fs.Remove(field);
                fs.Add(field);
            }
            // Sorting on ma_so0 also fixes the print order, because LoadDs copies each page view's
            // Sort onto its print table.
            table.DefaultView.Sort = "ma_so0";
            item[0].DataSource = table.DefaultView;
        }

        /// <summary>
        /// A null sender means the call comes from Closing and asks first, with Yes as default; a
        /// button click saves without asking. Load() makes sure all page tables are present before
        /// the whole dataset is handed to the save dialog.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                var messageResult =
                    ExMessageBox.Show(1122, StartupBase.SysObj, "Có muốn lưu dữ liệu không?", "",MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (messageResult == MessageBoxResult.No) return;
            }
            Load();
            var p = new Gltctm15Luu();
            if (JalroTra.StartupBase.M_LAN != "V")
                p.Title = "Saved list";
            p.DataSource = StartUp.dsGltctm133;
            p.ShowDialog();
        }
        private void OnView(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }
        /// <summary>
        /// Fetches every page listed in txtMautt that is not yet in the dataset, then rebinds all
        /// page grids. Copy() detaches the result from the DataSet returned by the reader, since a
        /// DataTable can belong to only one DataSet and Add would otherwise throw. Unlike LoadData,
        /// tables fetched here get no "order" sort.
        /// </summary>
        private void Load()
        {
            foreach (System.Data.DataRowView itemsSource in txtMautt.ItemsSource)
            {
                string page = itemsSource["page"].ToString().Trim();
                if (StartUp.dsGltctm133.Tables.Contains(page)) continue;

                StartUp._cmdGetData.CommandText = itemsSource["procedure"].ToString();
                StartUp._cmdGetData.Parameters["@Page"].Value = page;
                var tb = StartupBase.SysObj.ExcuteReader(StartUp._cmdGetData).Tables[0].Copy() ;
                tb.TableName = page;
                StartUp.dsGltctm133.Tables.Add(tb);
            }

            foreach (var item in StartUp.dgw)
            {
                var grd = ControlFunction.GetParentControl2(item[0], typeof(GridLayout)) as GridLayout;
                Load(item);
            }
        }

        /// <summary>
        /// Fetches one page on first selection only; once the table exists, returning early keeps
        /// any edits made to it. The table is removed from the returned DataSet before being added,
        /// for the same single-owner rule that Load() handles with Copy(), and its view is sorted
        /// by the page's "order" value.
        /// </summary>
        private void LoadData(DataRowView itemsSource)
        {
            var page = itemsSource["page"].ToString().Trim();
            var orderSort =  itemsSource["order"].ToString();
            if (StartUp.dsGltctm133.Tables.Contains(page)) return;

            StartUp._cmdGetData.CommandText = itemsSource["procedure"].ToString();
            StartUp._cmdGetData.Parameters["@Page"].Value = page;

            string test = StartupBase.SysObj.SqlString(StartUp._cmdGetData);
            System.Data.DataSet ds = StartupBase.SysObj.ExcuteReader(StartUp._cmdGetData);
            var table = ds.Tables[0];
            table.TableName = page;
            table.DefaultView.Sort = orderSort;
            ds.Tables.Remove(table); // chỉ tách bảng dữ liệu ra, giữ dataset gọi lại
            StartUp.dsGltctm133.Tables.Add(table);
        }

        /// <summary>
        /// Load() ensures every page table exists; LoadDs then builds the separate print dataset
        /// handed to the report dialog.
        /// </summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            Load();
            Gltctm15In p = new Gltctm15In();
            if (JalroTra.StartupBase.M_LAN != "V")
                p.Title = "Report form list";
            
            p.DsPrint = LoadDs();
            var ssTEST = p.DsPrint.Tables["VONCSH"];
            var ssTEST2 = p.DsPrint.Tables["tbColumn0"];


            p.ShowDialog();
        }

        /// <summary>
        /// Unlike save and edit, delete does not call Load() first, so the dialog sees only the
        /// pages loaded so far.
        /// </summary>
        private void OnDelete(object sender, RoutedEventArgs e)
        {
            Gltctm15Luu p = new Gltctm15Luu();
            if (JalroTra.StartupBase.M_LAN != "V")
                p.Title = "Delete";
            else
                p.Title = "Xoa";
            p.FormType = "Xoa";
            p.DataSource = StartUp.dsGltctm133;
            p.ShowDialog();
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            Load();
            Gltctm15Luu p = new Gltctm15Luu();
            if (JalroTra.StartupBase.M_LAN != "V")
                p.Title = "Edit";
            else
                p.Title = "Sua";
            p.FormType = "Sua";
            p.DataSource = StartUp.dsGltctm133;
            p.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Builds the print dataset. Free text from selected rows is gathered into StartUp.dtInfo
        /// row 0, a fresh tblInfo copy replaces the one in the page dataset, and then each page
        /// table is copied with only its in_ck = 1 rows. TSCDTTT and BDS rows get their text
        /// appended to the labels, and the VONCSH copy gets numbered account columns with header
        /// tables.
        /// </summary>
        private DataSet LoadDs()
        {
            var source = StartUp.dsGltctm133.Tables;
            string noi_dung = "";
            DataRow[] rows = null;

            // Joins the non-blank noi_dung values of all kind-3 rows, each followed by a newline;
            // a row whose text is only spaces is skipped.
            rows = source["KQHDKD_6"].Select("kind = 3");
            noi_dung = "";
            foreach (DataRow item in rows)
            {
                DataRow drNoiDung = item;
                if (!string.IsNullOrEmpty(drNoiDung["noi_dung"].ToString().Trim()))
                    noi_dung += drNoiDung["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung07"] = noi_dung;

            rows = source["CPXD"].Select("kind = 4");
            // The value left in noi_dung07 is this one: the first CPXD kind-4 row's text, or empty
            // when there is none. The single-value fields below follow the same first-row-or-empty
            // rule.
            StartUp.dtInfo.Rows[0]["noi_dung07"] = rows.Any() ? rows[0]["noi_dung"].ToString() : "";

            rows = source["DTTC"].Select("kind = 2");
            StartUp.dtInfo.Rows[0]["noi_dung11"] = rows.Any() ? rows[0]["noi_dung"].ToString() : "";

            rows = source["DGTC"].Select("kind = 2");
            StartUp.dtInfo.Rows[0]["noi_dung19"] = rows.Any() ? rows[0]["noi_dung"].ToString() : "";

            // Same join as above, over every kind-4 NOTTT row, into noi_dung08.
            rows = source["NOTTT"].Select("kind = 4");
            noi_dung = "";
            foreach (DataRow item in rows)
            {
                DataRow drNoiDung = item;
                if (!string.IsNullOrEmpty(drNoiDung["noi_dung"].ToString().Trim()))
                    noi_dung += drNoiDung["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung08"] = noi_dung;

            rows = source["TIENCK"].Select("kind = 3");
            StartUp.dtInfo.Rows[0]["noi_dung18"] = rows.Any() ? rows[0]["noi_dung"].ToString() : "";

            noi_dung = "";
            StartUp.dtInfo.Rows[0]["noi_dung16"] = noi_dung;

            rows = source["VONCSH"].Select("kind = 4");
            noi_dung = "";
            foreach (DataRow item in rows)
            {
                DataRow drNoiDung = item;
                if (!string.IsNullOrEmpty(drNoiDung["noi_dung"].ToString().Trim()))
                    noi_dung += drNoiDung["noi_dung"].ToString() + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung14"] = noi_dung;

            StartUp.AddHtmlField(StartUp.dsGltctm133);
            // tblInfo is replaced in the page dataset with a fresh copy of the info table.
            if (source.Contains("tblInfo"))
                source.Remove("tblInfo");
            if (!source.Contains("tblInfo"))
            {
                // The page dataset receives a copy, so StartUp.dtInfo itself is never owned by
                // that DataSet.
                var tblInfo = StartUp.dtInfo.Copy();
                source.Add(tblInfo);
            }

            DataSet ds = new DataSet();
            
            System.Data.DataTable tk_table = source["Dmtk"].Copy();

            // Copied again, because a table already in StartUp.dsGltctm133 cannot be added to a
            // second DataSet.
            ds.Tables.Add(source["tblInfo"].Copy());
            ds.Tables.Add(tk_table);
            // Every page table except tblInfo and Dmtk goes into the print set under its own name.
            // AcceptChanges commits pending edits on the page table before its rows are copied.
            for (int i = 0; i < source.Count; i++)
            {
                if (source[i].TableName.Trim() != "tblInfo" && source[i].TableName.Trim() != "Dmtk")
                {
                    string table_name = source[i].TableName.Trim();
                    source[table_name].AcceptChanges();
                    // The clone supplies the schema, so a page with no printable rows still
                    // appears as an empty table with the right columns. CopyToDataTable throws on
                    // an empty sequence, which is why it runs only when rows exist.
                    System.Data.DataTable dt = source[table_name].Clone();

                    rows = source[table_name].Select("in_ck = 1");
                    if (rows.Any()) dt = rows.CopyToDataTable();
                    dt.TableName = table_name;
                    dt.DefaultView.Sort = source[table_name].DefaultView.Sort;
                    ds.Tables.Add(dt);
                }
            }

            noi_dung = "";
            // Works on the print copies only: a non-blank noi_dung is appended on a new line to
            // both chi_tieu and chi_tieu2, so the page grids keep their own labels. noi_dung is
            // not changed in this loop, so noi_dung05, and noi_dung06 below, receive an empty
            // string.
            foreach (DataRow drNoiDung in ds.Tables["TSCDTTT"].Rows)
            {
                if (!string.IsNullOrEmpty(drNoiDung["noi_dung"].ToString().Trim()))
                {
                    drNoiDung["chi_tieu"] = drNoiDung["chi_tieu"].ToString().Trim() + "\n" + drNoiDung["noi_dung"].ToString();
                    drNoiDung["chi_tieu2"] = drNoiDung["chi_tieu2"].ToString().Trim() + "\n" + drNoiDung["noi_dung"].ToString();
                }
            }
            StartUp.dtInfo.Rows[0]["noi_dung05"] = noi_dung;

            noi_dung = "";
            foreach (DataRow drNoiDung in ds.Tables["BDS"].Rows)
            {
                if (!string.IsNullOrEmpty(drNoiDung["noi_dung"].ToString().Trim()))
                {
                    drNoiDung["chi_tieu"] = drNoiDung["chi_tieu"].ToString().Trim() + "\n" + drNoiDung["noi_dung"].ToString();
                    drNoiDung["chi_tieu2"] = drNoiDung["chi_tieu2"].ToString().Trim() + "\n" + drNoiDung["noi_dung"].ToString();
                }
                
            }
            StartUp.dtInfo.Rows[0]["noi_dung06"] = noi_dung;

            
            
            //Cột theo TK
            System.Data.DataTable dt1 = ds.Tables["VONCSH"];
            // tbColumn0 is a copy of the printable VONCSH rows in which the account columns are
            // renamed, while the VONCSH print table keeps its "A" names.
            System.Data.DataTable dt0 = dt1.Copy();
            dt0.TableName = "tbColumn0";
            System.Data.DataTable dtV = new System.Data.DataTable("tbHeaderV");
            System.Data.DataTable dtE = new System.Data.DataTable("tbHeaderE");
            dtV.Columns.Add("chi_tieu");
            dtE.Columns.Add("chi_tieu2");
            dtV.Rows.Add("");
            dtE.Rows.Add("");

            // Uses the same account rows as LoadPageVONCSH, with the last row excluded. The new
            // name uses dtV's column count before the add, and dtV starts with chi_tieu, so
            // numbering starts at 1. Example: with A111 and A112 present, A111 becomes Column1 and
            // A112 becomes Column2, with headers ten_tk in tbHeaderV and ten_tk2 in tbHeaderE.
            // Accounts without a column use no number.
            for (int i = 0; i < tk_table.Rows.Count - 1; i++)
            {
                DataRow row = tk_table.Rows[i];
                var name = "A" + row["tk"].ToString().Trim();
                if (!dt0.Columns.Contains(name)) continue;
                var c = dt0.Columns[name];
                c.ColumnName = string.Format("Column{0}", dtV.Columns.Count);
                dtV.Columns.Add(c.ColumnName);
                dtE.Columns.Add(c.ColumnName);

                dtV.Rows[0][c.ColumnName] = row["ten_tk"].ToString().Trim();
                dtE.Rows[0][c.ColumnName] = row["ten_tk2"].ToString().Trim();
            }
            ds.Tables.Add(dt0);
            ds.Tables.Add(dtV);
            ds.Tables.Add(dtE);
            return ds;
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets up bolding for one grid and chapter filters for every multi-grid page, then
        /// unsubscribes so a later Loaded does not attach a second RecordsInViewChanged handler.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (XamDataGrid)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                // Each time the visible records change, a record is bolded when its row's bold
                // value is "1" and set to normal otherwise. Records without a realized presenter
                // are skipped and are styled once they come into view.
                for (int i = 0; i < grid.Records.Count; i ++ )
                {
                    var recTemp = grid.Records[i] as DataRecord;
                    if (recTemp == null) continue;
                    var rtemp = RecordPresenter.FromRecord(recTemp);
                    if (rtemp == null)
                        continue;
                    if (recTemp.RecordType == RecordType.DataRecord)
                        if ((recTemp.DataItem as System.Data.DataRowView)["bold"].ToString().Equals("1"))
                            rtemp.FontWeight = FontWeights.Bold;
                        else
                            rtemp.FontWeight = FontWeights.Normal;
                }
            };
            
            // For a page split over several grids, grid i shows only the records whose chapter
            // equals i + 1. The loop walks all of StartUp.dgw rather than only the sender; with
            // the single-grid entries built in the constructor it adds no filters.
            foreach (var item in StartUp.dgw)
            {
                if (item.Length <= 1) continue;
                for(int i = 0; i < item.Length; i++)
                {
                    var rf = new RecordFilter();
                    rf.FieldName = "chapter";
                    rf.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, i + 1));
                    item[i].FieldLayouts[0].RecordFilters.Add(rf);
                }
            }
            grid.Loaded -= DataGrid_Loaded;
        }

        private void dgvDPPT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtDPPT.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        /// <summary>
        /// Copies the edited cell value into the page table row with the same ma_so. LIKE without
        /// wildcards works as an equality test here; the value is written only when exactly one row
        /// matches, so a missing or duplicated ma_so leaves the table unchanged.
        /// </summary>
        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            var page = (sender as BasicGridView).Tag.ToString();
            var rows = StartUp.dsGltctm133.Tables[page].Select("ma_so LIKE '" + (e.Cell.Record.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");
            if (rows.Length == 1)
            {
                rows[0][e.Cell.Field.Name] = e.Cell.Value;
            }
        }

        /// <summary>
        /// Turns each wheel notch into one line of scrolling, up for a positive Delta, and marks
        /// the event handled so outer scroll viewers do not scroll as well.
        /// </summary>
        private void TS_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sw = sender as System.Windows.Controls.ScrollViewer;
            if (e.Delta > 0)
                sw.LineUp();
            else
                sw.LineDown();
            e.Handled = true;
        }

        /// <summary>
        /// Deferred to Background priority, so the write runs after the current input has been
        /// processed, and then the text box's text is read. The text goes into noi_dung of the
        /// single KQHDKD row whose ma_so matches _dr2, and AcceptChanges commits it. Nothing
        /// happens before a KQHDKD record has been activated. The three handlers below follow the
        /// same pattern for NOTTT, QUY_2 and VONCSH.
        /// </summary>
        private void txtP02_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (_dr2 == null) return;
                var rows = StartUp.dsGltctm133.Tables["KQHDKD"].Select("ma_so LIKE '" + (_dr2.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");
                if (rows.Length == 1)
                {
                    rows[0]["noi_dung"] = (sender as System.Windows.Controls.TextBox).Text;
                    StartUp.dsGltctm133.Tables["KQHDKD"].AcceptChanges();
                }
            }));
        }

        private void txtP14_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (_dr8 == null) return;
                var rows = StartUp.dsGltctm133.Tables["NOTTT"].Select("ma_so LIKE '" + (_dr8.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");
                if (rows.Length == 1)
                {
                    rows[0]["noi_dung"] = this.txtP14.Text;
                    StartUp.dsGltctm133.Tables["NOTTT"].AcceptChanges();
                }
            }));
        }

        private void txtQUY_2_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (_dr16 == null) return;
                var rows = StartUp.dsGltctm133.Tables["QUY_2"].Select("ma_so LIKE '" + (_dr16.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");
                if (rows.Length == 1)
                {
                    rows[0]["noi_dung"] = (sender as System.Windows.Controls.TextBox).Text;
                    StartUp.dsGltctm133.Tables["QUY_2"].AcceptChanges();
                }
            }));
        }

        private void txtVONCSH_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (_dr15 == null) return;
                var rows = StartUp.dsGltctm133.Tables["VONCSH"].Select("ma_so LIKE '" + (_dr15.DataItem as DataRowView)["ma_so"].ToString().Trim() + "'");
                if (rows.Length == 1)
                {
                    rows[0]["noi_dung"] = this.txtVONCSH.Text;
                    StartUp.dsGltctm133.Tables["VONCSH"].AcceptChanges();
                }
            }));
        }
        private void btnCalculator_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("calc.exe");
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Asks first, with No as the default button; only Yes passes the current page key to
            // StartUp.Refresh.
            var message = ExMessageBox.Show(1123, StartupBase.SysObj, "Các dữ liệu nhập tay sẽ khôi phục về trạng thái ban đầu, có tiếp tục làm mới không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (message == MessageBoxResult.No) return;
            StartUp.Refresh((txtMautt.SelectedItem as System.Data.DataRowView)["page"].ToString().Trim());
        }

        /// <summary>
        /// True for both top-row and numeric-keypad digits; this relies on D0 to D9 and NumPad0 to
        /// NumPad9 being consecutive values in the WPF Key enum.
        /// </summary>
        public static bool IsKeyADigit(Key key)
        {
            return ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9));
        }

        /// <summary>
        /// Focus on the grid repeats the activation logic, so _dr8 and txtP14 follow the grid even
        /// without a new record activation.
        /// </summary>
        private void dgvNOTTT_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.dgvNOTTT_RecordActivated(sender, null);
        }

        private void dgvKQHDKD_GotFocus(object sender, RoutedEventArgs e)
        {
            this.dgvP02_RecordActivated(sender, null);
        }

        private void dgvQUY_21_GotFocus(object sender, RoutedEventArgs e)
        {
            this.dgvQUY_2_RecordActivated(sender, null);
        }

        void dgvDGTC_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtDGTC.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        /// <summary>
        /// Fetches the selected page if needed, binds its grids, which also activates their first
        /// record, and makes only its GridLayout visible. Hidden rather than Collapsed keeps the
        /// other layouts' space in the layout.
        /// </summary>
        private void txtMautt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataRowView = (DataRowView) txtMautt.SelectedItem;
            var view = dataRowView["page"].ToString().Trim();
            LoadData(dataRowView);
            foreach (var item in StartUp.dgw)
            {
                var grd = ControlFunction.GetParentControl2(item[0], typeof(GridLayout)) as GridLayout;
                if (grd.Name == view)
                {
                    Load(item);
                    grd.Visibility = Visibility.Visible;
                }
                else grd.Visibility = Visibility.Hidden;
            }
        }

        void dgvTSCDTTT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP12_TSCDTTT.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        void dgvCPXD_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var sd = sender as BasicGridView;
            if (sd != null && sd.ActiveRecord == null) return;
            txtP02_CPXD.DataContext = ((sd.ActiveRecord) as DataRecord).DataItem;
        }

        /// <summary>
        /// Shows the shared filter window and focuses its first date box. The Closing handler turns
        /// closing into hiding, so the same window can be shown again; each click adds one more
        /// handler, and each does the same cancel-and-hide.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            StartUp.loc.IsFirstLoad = false;
            StartUp.loc.Visibility = System.Windows.Visibility.Visible;
            StartUp.loc.txtNgay_ct1.Focus();
            StartUp.loc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                StartUp.loc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Walks up the visual tree and returns the first CellValuePresenter, including obj itself,
        /// or null once the root is reached without one.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject obj)
        {
            if (obj is CellValuePresenter) return obj;
            var cl_obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            if (cl_obj == null) return null;
            return FindAncestor(cl_obj);
        }
    }
}
