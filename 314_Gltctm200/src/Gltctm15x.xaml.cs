/*
 * Backs a multi-page report window in which the txtMautt combo box lists pages, and each page row
 * carries a page code and a stored procedure name. Choosing a page fetches that page's table into
 * StartUp.dsGltctm15 once, binds the grids grouped for it in StartUp.dgw, and shows only that
 * page's GridLayout. Record-activation handlers point detail text boxes at the active row, and
 * text-changed handlers write edited text back into the row with the same ma_so. Save, edit,
 * export and print first call Load() so every page's table is in the dataset. Printing then
 * gathers noi_dung text into StartUp.dtInfo and sends a dataset of in_ck = 1 rows to Gltctm15In.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using JalroTra.ControlLib;
using LorlaNor;
using MessageBox = JalroTra.ExMessageBox;

#endregion

namespace Gltctm200
{
    public partial class Gltctm15X
    {
        #region Khai báo biến

        /// <summary>
        /// Created in the deferred part of frmGltctm15X_Loaded; ViewTamplate does nothing while
        /// this is still null.
        /// </summary>
        private Gltctm15Mau mau = null;
        /// <summary>
        /// OnView returns without showing anything while this flag is false.
        /// </summary>
        public bool loadCompeleted = false;
        /// <summary>
        /// Taken from the window resources in frmGltctm15X_Loaded; its Text is set to the base
        /// currency code and its Value to true.
        /// </summary>
        private CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Taken from the window resources in frmGltctm15X_Loaded; its Value is true only when the
        /// language code is "V".
        /// </summary>
        private CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Last active record of the TIENCK grid, kept by dgvTIENCK_RecordActivated.
        /// </summary>
        private DataRecord _dr28 = null;
        /// <summary>
        /// Last active record of a P02 grid; txtP02_TextChanged reads its ma_so to find the KQHDKD
        /// row to update.
        /// </summary>
        private DataRecord _dr2 = null;
        /// <summary>
        /// Last active record of a NOTTT grid; txtP14_TextChanged reads its ma_so to find the NOTTT
        /// row to update.
        /// </summary>
        private DataRecord _dr8 = null;
        /// <summary>
        /// Last active record of a QUY grid; txtQUY_TextChanged reads its ma_so to find the QUY row
        /// to update.
        /// </summary>
        private DataRecord _dr16 = null;
        /// <summary>
        /// Last active record of a PPCT grid; txtPPCT_TextChanged reads its ma_so to find the PPCT
        /// row to update.
        /// </summary>
        private DataRecord _dr15 = null;

        #endregion

        #region "Contructor"

        public Gltctm15X()
        {
            InitializeComponent();
            // The handler is registered on the whole window, so a click anywhere is seen in the
            // preview phase before a grid handles it; grd_PreviewMouseLeftButtonDown then filters
            // it down to single clicks on grid cell text.
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(grd_PreviewMouseLeftButtonDown));
        }

        #endregion

        #region "Private Functions"

        /// <summary>
        /// Opens the Gltctm15Luu dialog in "Xoa" mode over the whole dataset. Unlike OnEdit it does
        /// not call Load() first, so only pages already fetched are in the dataset it receives.
        /// </summary>
        private void OnDelete(object sender, RoutedEventArgs e)
        {
            var objLuu = new Gltctm15Luu()
            {
                Title = StartupBase.M_LAN == "V" ? "Xoa" : "Delete",
                FormType = "Xoa",
                DataSource = StartUp.dsGltctm15
            };
            objLuu.ShowDialog();
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            // Fetches every page that is still missing and rebinds all grids, so the dialog gets
            // the complete dataset.
            Load();
            var objLuu = new Gltctm15Luu()
            {
                Title = StartupBase.M_LAN == "V" ? "Sua" : "Edit",
                FormType = "Sua",
                DataSource = StartUp.dsGltctm15
            };
            objLuu.ShowDialog();
        }

        /// <summary>
        /// Starts a drill-down when the user single-clicks the displayed text of a grid cell; every
        /// other click is ignored.
        /// </summary>
        private void grd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double click arrives with ClickCount 2, so only the first click of a sequence
                // gets past this point.
                if (e.ClickCount > 1) return;
                if (!(e.Source is XamDataGrid)) return;
                // Drill-down runs only in mode "1" of BrowseHelper.DrillDownType.
                if (BrowseHelper.DrillDownType != "1") return;
                string sType = e.OriginalSource.GetType().ToString();
                // The exact type name is compared, so only a plain TextBlock passes and a subclass
                // of it does not.
                if (sType != "System.Windows.Controls.TextBlock") return;
                var txtBlock = e.OriginalSource as TextBlock;
                // If no CellValuePresenter lies above the text block, FindAncestor returns null
                // and cel is passed on as null.
                CellValuePresenter cel = (CellValuePresenter)FindAncestor(txtBlock);
                // Spaces are trimmed first and then leading and trailing commas, so " 1,234, "
                // becomes "1,234" while inner commas stay.
                BrowseHelper.DrillDownCode((e.Source as XamDataGrid), txtBlock.Text.Trim().Trim(','), cel);
            }
            catch (Exception ex)
            {
                // Any failure is logged here and not rethrown, so a bad click never breaks the
                // window.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time. It returns the first CellValuePresenter
        /// it meets, which can be obj itself, or null once the root is passed.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject obj)
        {
            if (obj is CellValuePresenter) return obj;
            else
            {
                var parent = VisualTreeHelper.GetParent(obj);
                if (parent == null) return null;
                return FindAncestor(parent);
            }
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            ViewTamplate();
        }

        /// <summary>
        /// Runs the export at Background priority, so it starts only after the rebinding done by
        /// Load() has been processed.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Load();
            Dispatcher.BeginInvoke(new Action(() => { Gltctm15In.Export(null, 1, 29); }), DispatcherPriority.Background);
        }

        public void frmGltctm15X_Loaded(object sender, RoutedEventArgs e)
        {
            // The visible column of each page row depends on the language: chi_tieu for "V",
            // chi_tieu2 for any other code.
            txtMautt.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "chi_tieu" : "chi_tieu2";
            // Each row of this view supplies the page and procedure columns that Load() and
            // txtMautt_SelectionChanged use to fetch page tables.
            txtMautt.ItemsSource = StartUp.TT200Gltctm.DefaultView;
            Voucher_Ma_nt0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Ma_nt0");
            Voucher_Lan0 = (CodeValueBindingObject)frmGltctm15X.FindResource("Voucher_Lan0");
            Voucher_Lan0.Text = StartupBase.M_LAN;
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            Voucher_Ma_nt0.Text = StartUp.M_ma_nt0;
            Voucher_Ma_nt0.Value = true;
            LanguageProvider.Language = StartupBase.M_LAN;
            // Sets the window title only when the command info row exists and has a loai_title_bc
            // column. Any exception is swallowed, so a title problem never stops the window from
            // loading.
            try
            {
                DataRow rDataRow = StartUp.drCommandInfo;
                if (rDataRow != null && rDataRow.Table.Columns.Contains("loai_title_bc")) BrowseHelper.SetTitle(this, rDataRow["loai_title_bc"].ToString().Trim());
            }
            catch (Exception)
            {
            }

            // Queued at Background priority, so it runs after this handler has finished.
            // StartUp.dgw below is therefore already assigned when SelectedIndex = 0 raises
            // txtMautt_SelectionChanged, which loops over it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                mau = new Gltctm15Mau();
                txtMautt.SelectedIndex = 0;
            }), DispatcherPriority.Background);

            // Holds one array per page. The first grid of each array locates the page's
            // GridLayout, and its Tag names the table. Grids in the same array share one table and
            // are split by the chapter filter that DataGrid_Loaded adds, so the four NOTTT grids
            // show chapters 1 to 4.
            StartUp.dgw = new List<XamDataGrid[]>() 
            {
                new[] { dgvP01 },
                new[] { dgvP02_1 },
                new[] { dgvP02_2, dgvP02_3, dgvP02_4 },
                new[] { dgvP02_5 },
                new[] { dgvP02_6 },
                new[] { dgvP02_7, dgvP02_8 },
                new[] { dgvP02_9 },
                new[] { dgvP02_10, dgvP02_11 },
                new[] { dgvP03 },
                new[] { dgvP05 },
                new[] { dgvP04 },
                new[] { dgvP06 },
                new[] { dgvP07 },
                new[] { dgvNOTTT_1, dgvNOTTT_2, dgvNOTTT_3, dgvNOTTT_4 },
                new[] { dgvPTNB },
                new[] { dgvDPPT },
                new[] { dgvDTTC },
                new[] { dgvDTTC2 },
                new[] { dgvDTTC3 },
                new[] { dgvP12 },
                new[] { dgvTRATRUOC },
                new[] { dgvTRATRUOC2 },
                new[] { dgvVONCSH },
                new[] { dgvPPCT, dgvPPCT_2, dgvPPCT_3 },
                new[] { dgvQUY1 },
                new[] { dgvQUY2 },
                new[] { dgvDTCP },
                new[] { dgvTIENCK },
                new[] { dgvDGTC },
            };
        }

        /// <summary>
        /// Clears data through StartUp.DeleteData and then calls OnSave with a null sender, which
        /// makes OnSave ask before saving. Answering No skips the save but does not cancel the
        /// closing.
        /// </summary>
        private void Gltctm15X_Closing(object sender, CancelEventArgs e)
        {
            StartUp.DeleteData();
            OnSave(null, null);
        }

        /// <summary>
        /// Every RecordActivated handler follows this pattern: return when there is no active
        /// record, otherwise give the detail box the record's DataItem, a DataRowView of the bound
        /// table view. The handlers never read e, so the focus handlers can call them with null.
        /// </summary>
        private void dgvP01_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP01.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        /// <summary>
        /// Binds seven detail boxes, txtP02 to txtP08, to the same row. LoadNoi_dung may later
        /// rebind txtP03, txtP04, txtP05 or txtP07 to a page's kind-6 row.
        /// </summary>
        private void dgvP02_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP02.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP03.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP04.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP05.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP06.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP07.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP08.DataContext = (grd.ActiveRecord as DataRecord).DataItem;

            // Stored after the boxes are bound, so that txtP02_TextChanged knows which row's ma_so
            // to look up.
            _dr2 = ((sender as BasicGridView).ActiveRecord as DataRecord);
        }

        private void dgvP03_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP09.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvP04_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP11.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvP05_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP10.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvP06_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP12.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvP08_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP13.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        /// <summary>
        /// Binds txtDTTC, txt18 and txt19 to the active DTTC row.
        /// </summary>
        private void dgvDTTC_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtDTTC.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txt18.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txt19.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvNOTTT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP14.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            // Stored so that txtP14_TextChanged can write the box's text back to this row in the
            // NOTTT table.
            _dr8 = ((sender as BasicGridView).ActiveRecord as DataRecord);
        }

        private void dgvTRATRUOC_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP21.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txtP22.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvP12_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtP20.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvPPCT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtPPCT.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            // Stored so that txtPPCT_TextChanged can write the box's text back to this row in the
            // PPCT table.
            _dr15 = ((sender as BasicGridView).ActiveRecord as DataRecord);
        }

        private void dgvQUY_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txt25.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            txt26.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            // Stored so that txtQUY_TextChanged can write the box's text back to this row in the
            // QUY table.
            _dr16 = ((sender as BasicGridView).ActiveRecord as DataRecord);
        }

        private void dgvDTCP_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtDTCP.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvTIENCK_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtTIENCK.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
            // Keeps the active TIENCK record in _dr28.
            _dr28 = ((sender as BasicGridView).ActiveRecord as DataRecord);
        }

        private void Gltctm15X_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only acts with no modifier held, so Ctrl+F2 or Shift+F7 do nothing here. F2 shows
            // the template and F7 prints.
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
        }

        /// <summary>
        /// Shows the active row of the focused grid on the selected page through mau.View. It finds
        /// the GridLayout whose Name equals the page code, looks inside it for the grid that holds
        /// keyboard focus, and returns quietly when there is no template object, no selection, no
        /// focused grid or no active row.
        /// </summary>
        private void ViewTamplate()
        {
            if (mau == null || txtMautt.SelectedItem == null) return;
            string page = (txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim();
            BasicGridView gridParent = null;
            foreach (XamDataGrid[] item in StartUp.dgw)
            {
                // Each group's first grid is used to find the GridLayout containing it; that
                // layout's Name must equal a page code for the page to be found.
                var grp = ControlFunction.GetParentControl2(item[0], typeof(GridLayout)) as GridLayout;
                if (grp.Name == page)
                {
                    gridParent = GetView2(grp);
                    break;
                }
            }
            if (gridParent == null) return;
            var rec = gridParent.ActiveRecord;
            if (rec == null || (rec as DataRecord).DataItem == null) return;
            mau.View((rec as DataRecord).DataItem as DataRowView, page);
        }

        /// <summary>
        /// Searches depth-first for a BasicGridView that has keyboard focus within it. Panels are
        /// searched child by child and content controls through their Content, while other element
        /// types are not entered. A null item, such as non-UIElement content, gives null.
        /// </summary>
        private BasicGridView GetView2(UIElement item)
        {
            if (item is BasicGridView && item.IsKeyboardFocusWithin) return item as BasicGridView;
            if (item is Panel)
            {
                foreach (UIElement it in (item as Panel).Children)
                {
                    var temp2 = GetView2(it);
                    if (temp2 != null) return temp2;
                }
            }
            if (item is ContentControl) return GetView2((item as ContentControl).Content as UIElement);
            return null;
        }

        /// <summary>
        /// Binds one group of grids to its page table; the VONCSH page takes its own path because
        /// its columns are built at run time. Setting DataSource to null before assigning the view
        /// forces a rebind even when the view is the same. Any failure, such as a missing table or
        /// an empty one making Records[0] throw, is only written to debug output, and LoadNoi_dung
        /// is then skipped.
        /// </summary>
        public void Load(XamDataGrid[] item)
        {
            try
            {
                // The table name comes from the first grid's Tag, so every grid in a group must
                // belong to the same table.
                string page = item[0].Tag.ToString();
                if (page == "VONCSH")
                {
                    LoadPageVONCSH(item);
                    return;
                }
                DataTable table = StartUp.dsGltctm15.Tables[page];
                for (int i = 0; i < item.Length; i++)
                {
                    item[i].DataSource = null;
                    // All grids of a group share the one DefaultView, so the row filter that
                    // LoadNoi_dung sets on it applies to all of them.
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
        /// Hides kind-6 rows from the grids and binds the page's first kind-6 row to that page's
        /// text box. For example, on page CPXD with a kind-6 row, txtP07 gets that row; pages not
        /// listed in the switch only get the filter.
        /// </summary>
        private void LoadNoi_dung(string page, DataTable table)
        {
            table.DefaultView.RowFilter = "kind <> 6";
            // A separate DataView sorted on kind is needed because FindRows searches on the sort
            // key, and the default view now filters kind 6 out. FindRows returns an empty array
            // when there is no match.
            var drs = new DataView(table) { Sort = "kind" }.FindRows(6);
            if (drs == null || !drs.Any()) return;
            switch (page)
            {
                case "TSCDHH":
                    txtP03.DataContext = drs[0];//ND hop nhat quyet toan ( mua tscdhh ngoài)
                    break;
                case "TSCDTTT":
                    txtP04.DataContext = drs[0];//ND hop nhat quyet toan ( mua tssdttt ngoài)
                    break;
                case "TSCDVH":
                    txtP05.DataContext = drs[0];//ND hop nhat quyet toan ( mua tssdvh ngoài)
                    break;
                case "CPXD":
                    txtP07.DataContext = drs[0];//ND hop nhat quyet toan ( chi phí xây dựng ngoài)
                    break;
                case "DTTC":
                    txtDTTC.DataContext = drs[0];//ND hop nhat quyet toan ( DTTC Đã hình thành)
                    break;
                case "CTVDT":
                    txtP12.DataContext = drs[0];//ND công trình dở dang tài sản hình thành sau NDT có hình thành tài sản
                    break;
                case "DGTC":
                    txtDGTC.DataContext = drs[0];//ND Giá trị tài sản được ghi tăng
                    break;
            }
        }

        /// <summary>
        /// Builds the VONCSH grid columns from the account list. Each row of the dataset's first
        /// table becomes a column named "A" plus its tk, for example tk 111 giving A111, when the
        /// page table has that column and the grid does not yet have the field. The T_A, tk, in_ck
        /// and ket_xuat fields are then added or moved to the end.
        /// </summary>
        private void LoadPageVONCSH(XamDataGrid[] item)
        {
            Debug.WriteLine("LoadPageVONCSH");
            DataTable table = StartUp.dsGltctm15.Tables[item[0].Tag.ToString()];
            var grid = item[0];
            var fieldd = grid.FieldLayouts[0].Fields;
            var tmptk = StartUp.dsGltctm15.Tables[0];
            // Renames the dataset's first table to "Dmtk", the name OnPrint later copies into the
            // print dataset. Load() reaches this method through Load(item) for the VONCSH group.
            tmptk.TableName = "Dmtk";

            // One shared editor style for the money columns: mask and format from
            // StartUp.M_Ip_Tien, the current thread culture for number formatting, a space as
            // prompt character, and read-only by default.
            Style tkStyle = new Style(typeof(NumericTextBox));
            Setter tk1 = new Setter(XamMaskedEditor.MaskProperty, StartUp.M_Ip_Tien);
            Setter tk2 = new Setter(ValueEditor.FormatProperty, StartUp.M_Ip_Tien);
            Setter tk3 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter tk4 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter tk5 = new Setter(ValueEditor.IsReadOnlyProperty, true);
            tkStyle.Setters.Add(tk1);
            tkStyle.Setters.Add(tk2);
            tkStyle.Setters.Add(tk3);
            tkStyle.Setters.Add(tk4);
            tkStyle.Setters.Add(tk5);
            // The trigger reads the kind cell of the record that owns the editor's
            // CellValuePresenter. When kind equals "4" the editor becomes editable, so only kind-4
            // rows accept input in these columns.
            var tg = new DataTrigger();
            var bTg = new Binding();
            bTg.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bTg.Path = new PropertyPath("Record.Cells[kind].Value");
            var tTg = new Setter();
            tTg.Property = ValueEditor.IsReadOnlyProperty;
            tTg.Value = false;
            tg.Binding = bTg;
            tg.Value = "4";
            tg.Setters.Add(tTg);
            tkStyle.Triggers.Add(tg);
            var name = "";
            // The loop stops one short of Rows.Count, so the last row of the account table never
            // becomes a column.
            for (int i = 0; i < tmptk.Rows.Count - 1; i++)
            {
                DataRow x = tmptk.Rows[i];
                name = "A" + x["tk"].ToString().Trim();
                // Fields already present are skipped, so repeated loads of this page do not add
                // duplicate columns.
                if (fieldd.Any(x1 => x1.Name == name)) continue;
                if (!table.Columns.Contains(name)) continue;
                Field textBoxYes20A12 = new Field(name)
                {
                    Label = StartUp.M_LAN == "V" ? x["ten_tk"].ToString().Trim() : x["ten_tk2"].ToString().Trim(),
                    Settings =
                    {
                        LabelTextAlignment = TextAlignment.Center,
                        EditorStyle = tkStyle
                    },
                    Tag = "M_IP_TIEN"
                };
                fieldd.Add(textBoxYes20A12);
            }

            name = "T_A";
            if (fieldd.All(x => x.Name != name))
            {
                // A missing column is added to the table with the default string type, so the
                // field always has data to bind to.
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                Field textBoxYes20A12 = new Field(name)
                {
                    Label = StartUp.M_LAN == "V" ? "Tổng cộng" : "Total",
                    Settings =
                    {
                        LabelTextAlignment = TextAlignment.Center,
                        AllowEdit = false,
                        EditorStyle = tkStyle
                    },
                    Tag = "M_IP_TIEN"
                };
                fieldd.Add(textBoxYes20A12);
            }

            name = "tk";
            if (fieldd.All(x => x.Name != name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                Field textBoxYes20A12 = new Field(name)
                {
                    Label = StartUp.M_LAN == "V" ? "Tk" : "Account",
                    Settings =
                    {
                        LabelTextAlignment = TextAlignment.Left,
                        AllowEdit = false
                    }
                };
                fieldd.Add(textBoxYes20A12);
            }
            else
            {
                // An existing field is removed and added again, which moves it after any account
                // columns added in this pass. The same is done for in_ck and ket_xuat below.
                Field textBoxYes20A12 = fieldd["tk"];
                fieldd.Remove(textBoxYes20A12);
                fieldd.Add(textBoxYes20A12);
            }

            name = "in_ck";
            if (fieldd.All(x => x.Name != name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                Field textBoxYes20A12 = new Field(name)
                {
                    Label = StartUp.M_LAN == "V" ? "In/Không in" : "Print/Not print",
                    Settings =
                    {
                        LabelTextAlignment = TextAlignment.Left,
                        AllowEdit = false
                    }
                };
                fieldd.Add(textBoxYes20A12);
            }
            else
            {
                Field textBoxYes20A12 = fieldd["in_ck"];
                fieldd.Remove(textBoxYes20A12);
                fieldd.Add(textBoxYes20A12);
            }

            name = "ket_xuat";
            if (fieldd.All(x => x.Name != name))
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                Field textBoxYes20A12 = new Field(name)
                {
                    Label = StartUp.M_LAN == "V" ? "Kết xuất" : "Export",
                    Settings =
                    {
                        LabelTextAlignment = TextAlignment.Left,
                        AllowEdit = false
                    }
                };
                fieldd.Add(textBoxYes20A12);
            }
            else
            {
                Field textBoxYes20A12 = fieldd["ket_xuat"];
                fieldd.Remove(textBoxYes20A12);
                fieldd.Add(textBoxYes20A12);
            }
            // Rows are ordered by ma_so0 before the view is bound.
            table.DefaultView.Sort = "ma_so0";
            item[0].DataSource = table.DefaultView;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // A null sender means the call came from Gltctm15X_Closing, so the user is first asked
            // to confirm; the Save button skips the question.
            if (sender == null)
                if (
                    MessageBox.Show(1122, StartupBase.SysObj, "Có muốn lưu dữ liệu không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) ==
                    MessageBoxResult.No)
                    return;
            // Every page table must be present before the save dialog receives the dataset.
            Load();
            var objLuu = new Gltctm15Luu();
            // The dialog's default title stays for language "V"; other languages get an English
            // title.
            if (StartupBase.M_LAN != "V") objLuu.Title = "Saved list";
            objLuu.DataSource = StartUp.dsGltctm15;
            objLuu.ShowDialog();
        }

        private void OnView(object sender, RoutedEventArgs e)
        {
            if (!loadCompeleted) return;
            ViewTamplate();
        }

        /// <summary>
        /// Fetches every page listed in txtMautt that is not yet in StartUp.dsGltctm15 and then
        /// rebinds every grid group. Pages already fetched are not queried again, so edits kept in
        /// their tables survive.
        /// </summary>
        private void Load()
        {
            foreach (DataRowView row in txtMautt.ItemsSource)
            {
                string page = row["page"].ToString().Trim();
                if (StartUp.dsGltctm15.Tables.Contains(page)) continue;
                // The shared command is reused for each page: its text becomes the page's
                // procedure and its @Page parameter the page code.
                StartUp._cmdGetData.CommandText = row["procedure"].ToString();
                StartUp._cmdGetData.Parameters["@Page"].Value = page;
                var rDataSet = StartupBase.SysObj.ExcuteReader(StartUp._cmdGetData);
                DataTable table = rDataSet.Tables[0];
                // The table is removed from the returned DataSet first because a DataTable can
                // belong to only one DataSet, and Add would otherwise throw.
                rDataSet.Tables.Remove(table);
                table.TableName = page;
                StartUp.dsGltctm15.Tables.Add(table);
            }
            foreach (XamDataGrid[] item in StartUp.dgw)
            {
                Load(item);
            }
        }

        /// <summary>
        /// Copies the explanatory noi_dung text of selected rows into StartUp.dtInfo and then opens
        /// Gltctm15In with a print dataset. Load() runs first, so the page tables named below are
        /// all present.
        /// </summary>
        private void OnPrint(object sender, RoutedEventArgs e)
        {
            Load();
            // The rows of one kind are copied into an empty clone of the table. Each non-blank
            // noi_dung is joined with a line break after it; for example, kind-3 rows with
            // noi_dung "A", "" and "B" give "A", newline, "B", newline.
            var kind3 = StartUp.dsGltctm15.Tables["TSCDHH"].Clone();
            StartUp.dsGltctm15.Tables["TSCDHH"].Select("kind = 3").CopyToDataTable(kind3,LoadOption.PreserveChanges);
            var text = "";

            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung03"] = text;

            kind3 = StartUp.dsGltctm15.Tables["TSCDTTT"].Clone();
            StartUp.dsGltctm15.Tables["TSCDTTT"].Select("kind = 3").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung05"] = text;

			kind3 = StartUp.dsGltctm15.Tables["TSCDVH"].Clone();
            StartUp.dsGltctm15.Tables["TSCDVH"].Select("kind = 3").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung04"] = text;

            // NOTTT and BDS take their text from kind-4 rows, unlike the kind-3 pages above.
            kind3 = StartUp.dsGltctm15.Tables["NOTTT"].Clone();
            StartUp.dsGltctm15.Tables["NOTTT"].Select("kind = 4").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung08"] = text;

            kind3 = StartUp.dsGltctm15.Tables["BDS"].Clone();
            StartUp.dsGltctm15.Tables["BDS"].Select("kind = 4").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung06"] = text;

            kind3 = StartUp.dsGltctm15.Tables["CPXD"].Clone();
            StartUp.dsGltctm15.Tables["CPXD"].Select("kind = 4").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            // Only the first matching row's noi_dung is used, and an empty string is written when
            // no row matches. DTTC, TIENCK and DGTC below follow the same rule with their own
            // kinds.
            StartUp.dtInfo.Rows[0]["noi_dung07"] = kind3.Rows.Count == 0 ? "" : kind3.Rows[0]["noi_dung"].ToString();

            kind3 = StartUp.dsGltctm15.Tables["DTTC"].Clone();
            StartUp.dsGltctm15.Tables["DTTC"].Select("kind = 2").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung11"] = kind3.Rows.Count == 0 ? "" : kind3.Rows[0]["noi_dung"].ToString();

            kind3 = StartUp.dsGltctm15.Tables["QUY"].Clone();
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung16"] = text;

            kind3 = StartUp.dsGltctm15.Tables["CTVDT"].Clone();
            StartUp.dsGltctm15.Tables["CTVDT"].Select("kind = 3").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            text = "";
            foreach (DataRow row in kind3.Rows)
            {
                if (!string.IsNullOrEmpty(row["noi_dung"].ToString().Trim()))
                    text = text + row["noi_dung"] + Environment.NewLine;
            }
            StartUp.dtInfo.Rows[0]["noi_dung12"] = text;

            kind3 = StartUp.dsGltctm15.Tables["TIENCK"].Clone();
            StartUp.dsGltctm15.Tables["TIENCK"].Select("kind = 3").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung18"] = kind3.Rows.Count == 0 ? "" : kind3.Rows[0]["noi_dung"].ToString();

            kind3 = StartUp.dsGltctm15.Tables["DGTC"].Clone();
            StartUp.dsGltctm15.Tables["DGTC"].Select("kind = 2").CopyToDataTable(kind3, LoadOption.PreserveChanges);
            StartUp.dtInfo.Rows[0]["noi_dung19"] = kind3.Rows.Count == 0 ? "" : kind3.Rows[0]["noi_dung"].ToString();




            StartUp.AddHtmlField(StartUp.dsGltctm15);

            // Any older tblInfo is removed and a fresh copy of dtInfo is added, so the print data
            // holds the texts just written. The lookups of "tblInfo" below rely on dtInfo itself
            // being named tblInfo.
            if (StartUp.dsGltctm15.Tables.Contains("tblInfo"))
                StartUp.dsGltctm15.Tables.Remove("tblInfo");
            if (!StartUp.dsGltctm15.Tables.Contains("tblInfo"))
            {
                var tableInfo = StartUp.dtInfo.Copy();
                StartUp.dsGltctm15.Tables.Add(tableInfo);
            }
            Gltctm15In GltctmIn = new Gltctm15In();
            if (StartupBase.M_LAN != "V") GltctmIn.Title = "Report form list";

            // The print dataset receives copies of the info table and the account table, followed
            // by one table for every other page table.
            DataSet dsInfo = new DataSet();
            dsInfo.Tables.Add(StartUp.dsGltctm15.Tables["tblInfo"].Copy());
            dsInfo.Tables.Add(StartUp.dsGltctm15.Tables["Dmtk"].Copy());
            for (int i = 0; i < StartUp.dsGltctm15.Tables.Count; i++)
            {
                if (StartUp.dsGltctm15.Tables[i].TableName.Trim() != "tblInfo" && StartUp.dsGltctm15.Tables[i].TableName.Trim() != "Dmtk")
                {
                    string tableName = StartUp.dsGltctm15.Tables[i].TableName.Trim();
                    // Pending edits are committed before the rows to print are selected.
                    StartUp.dsGltctm15.Tables[tableName].AcceptChanges();
                    var table = StartUp.dsGltctm15.Tables[tableName].Clone();
                    // Only rows with in_ck = 1 are printed; for example, a table of five rows with
                    // two marked gives a two-row print table. When none are marked, the empty
                    // clone is kept so the report still finds the table by name with its schema.
                    DataRow[] dr = StartUp.dsGltctm15.Tables[tableName].Select("in_ck = 1");
                    if (dr.Any())
                        table = dr.CopyToDataTable();
                    table.TableName = tableName;
                    dsInfo.Tables.Add(table);
                }
            }
            GltctmIn.DsPrint = dsInfo;
            GltctmIn.ShowDialog();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Attaches a RecordsInViewChanged handler that sets bold or normal font weight from each
        /// row's bold column, then adds the chapter filters to every grid group that has more than
        /// one grid. The handler detaches itself at the end, so this runs once per grid.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (XamDataGrid)sender;
            grid.RecordsInViewChanged += delegate (object s, RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var rec = grid.Records[i] as DataRecord;
                    if (rec != null)
                    {
                        // RecordPresenter.FromRecord gives null for records that are not realized,
                        // so only rows on screen are styled; the event fires again as rows scroll
                        // into view.
                        var recPresenter = RecordPresenter.FromRecord(rec);
                        if (recPresenter != null && rec.RecordType == RecordType.DataRecord)
                            if ((rec.DataItem as DataRowView)["bold"].ToString().Equals("1")) recPresenter.FontWeight = FontWeights.Bold;
                            else recPresenter.FontWeight = FontWeights.Normal;
                    }
                }
            };

            foreach (XamDataGrid[] item in StartUp.dgw)
            {
                if (item.Length > 1)
                {
                    for (int i = 0; i < item.Length; i++)
                    {
                        //tách các grid trên cùng 1 tab
                        var r = new RecordFilter();
                        r.FieldName = "chapter";
                        // The grid at index i shows only rows whose chapter equals i + 1, so
                        // dgvPPCT_3 shows chapter 3.
                        r.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, i + 1));
                        item[i].FieldLayouts[0].RecordFilters.Add(r);
                    }
                }
            }

            grid.Loaded -= DataGrid_Loaded;
        }

        private void dgvDPPT_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtDPPT.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        private void dgvPTNB_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtPTNB.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        /// <summary>
        /// Copies an edited cell's value into the row of the grid's Tag table whose ma_so matches
        /// the edited row. The value is written only when exactly one row matches.
        /// </summary>
        private void dgv_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            var tag = (sender as BasicGridView).Tag.ToString();
            var drs = StartUp.dsGltctm15.Tables[tag].Select("ma_so LIKE '" + ((e.Cell.Record.DataItem as DataRowView)["ma_so"]).ToString().Trim() + "'");
            if (drs.Length == 1) drs[0][e.Cell.Field.Name] = e.Cell.Value;
        }

        private void TS_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scv = sender as ScrollViewer;
            // Each wheel notch scrolls one line whatever the size of Delta, and marking the event
            // handled stops the default scrolling.
            if (e.Delta > 0) scv.LineUp(); else scv.LineDown();
            e.Handled = true;
        }

        /// <summary>
        /// The work is queued at Background priority so it runs after the current input has been
        /// processed. It writes the box's text into the KQHDKD row matching _dr2's ma_so and
        /// commits it, and does nothing before any P02 record has been activated.
        /// </summary>
        private void txtP02_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_dr2 == null) return;
                var drs = StartUp.dsGltctm15.Tables["KQHDKD"].Select("ma_so LIKE '" + ((_dr2.DataItem as DataRowView)["ma_so"]).ToString().Trim() + "'");
                if (drs.Length == 1)
                {
                    drs[0]["noi_dung"] = (sender as TextBox).Text;
                    StartUp.dsGltctm15.Tables["KQHDKD"].AcceptChanges();
                }
            }));
        }

        /// <summary>
        /// Same write-back as txtP02_TextChanged, for the NOTTT row of _dr8, reading txtP14.Text
        /// directly.
        /// </summary>
        private void txtP14_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_dr8 == null) return;
                var drs = StartUp.dsGltctm15.Tables["NOTTT"].Select("ma_so LIKE '" + ((_dr8.DataItem as DataRowView)["ma_so"]).ToString().Trim() + "'");
                if (drs.Length == 1)
                {
                    drs[0]["noi_dung"] = txtP14.Text;
                    StartUp.dsGltctm15.Tables["NOTTT"].AcceptChanges();
                }
            }));
        }

        private void btnCalculator_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("calc.exe");
        }

        /// <summary>
        /// The question defaults to No, and only Yes reaches StartUp.Refresh with the selected
        /// page's code.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (
                MessageBox.Show(1123, StartupBase.SysObj, "Các dữ liệu nhập tay sẽ khôi phục về trạng thái ban đầu, có tiếp tục làm mới không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) == MessageBoxResult.No)
                return;
            StartUp.Refresh((txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim());
        }

        /// <summary>
        /// Same write-back as txtP02_TextChanged, for the QUY row of _dr16.
        /// </summary>
        private void txtQUY_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_dr16 == null) return;
                var drs = StartUp.dsGltctm15.Tables["QUY"].Select("ma_so LIKE '" + ((_dr16.DataItem as DataRowView)["ma_so"]).ToString().Trim() + "'");
                if (drs.Length == 1)
                {
                    drs[0]["noi_dung"] = (sender as TextBox).Text;
                    StartUp.dsGltctm15.Tables["QUY"].AcceptChanges();
                }
            }));
        }

        /// <summary>
        /// Same write-back as txtP02_TextChanged, for the PPCT row of _dr15, reading txtPPCT.Text
        /// directly.
        /// </summary>
        private void txtPPCT_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (_dr15 == null) return;
                var drs = StartUp.dsGltctm15.Tables["PPCT"].Select("ma_so LIKE '" + ((_dr15.DataItem as DataRowView)["ma_so"]).ToString().Trim() + "'");
                if (drs.Length == 1)
                {
                    drs[0]["noi_dung"] = txtPPCT.Text;
                    StartUp.dsGltctm15.Tables["PPCT"].AcceptChanges();
                }
            }));
        }

        public static bool IsKeyADigit(Key key)
        {
            // Relies on the Key enum ordering D0 to D9 and NumPad0 to NumPad9 in two contiguous
            // runs, so Key.D5 and Key.NumPad5 give true and Key.A gives false.
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        private void dgvP12_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A digit key puts dgvP12 into edit mode, so typing a number starts an edit on the
            // active cell.
            if (IsKeyADigit(e.Key)) dgvP12.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }
        /// <summary>
        /// Focus handlers reuse the activation handlers with null arguments, so the detail boxes
        /// and the stored record follow the grid that gains focus even when its active record has
        /// not changed.
        /// </summary>
        private void dgvNOTTT_1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dgvNOTTT_RecordActivated(sender, null);
        }

        private void dgvP02_1_GotFocus(object sender, RoutedEventArgs e)
        {
            dgvP02_RecordActivated(sender, null);
        }

        private void dgvPPCT_GotFocus(object sender, RoutedEventArgs e)
        {
            dgvPPCT_RecordActivated(sender, null);
        }

        private void dgvQUY1_GotFocus(object sender, RoutedEventArgs e)
        {
            dgvQUY_RecordActivated(sender, null);
        }

        private void dgvDGTC_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grd = sender as BasicGridView;
            if (grd.ActiveRecord == null) return;
            txtDGTC.DataContext = (grd.ActiveRecord as DataRecord).DataItem;
        }

        /// <summary>
        /// Fetches the selected page's table when it is missing, in the same way as Load(), then
        /// binds each grid group whose GridLayout is named after the page. Other layouts are set to
        /// Hidden, which keeps their layout space.
        /// </summary>
        private void txtMautt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtMautt.SelectedItem == null) return;
            string page = (txtMautt.SelectedItem as DataRowView)["page"].ToString().Trim();
            if (!StartUp.dsGltctm15.Tables.Contains(page))
            {
                StartUp._cmdGetData.CommandText = (txtMautt.SelectedItem as DataRowView)["procedure"].ToString();
                StartUp._cmdGetData.Parameters["@Page"].Value = (txtMautt.SelectedItem as DataRowView)["page"].ToString();
                var rDataSet = StartupBase.SysObj.ExcuteReader(StartUp._cmdGetData);
                DataTable table = rDataSet.Tables[0];
                rDataSet.Tables.Remove(table);
                table.TableName = page;
                StartUp.dsGltctm15.Tables.Add(table);
            }
            foreach (XamDataGrid[] item in StartUp.dgw)
            {
                GridLayout grp = ControlFunction.GetParentControl2(item[0], typeof(GridLayout)) as GridLayout;
                if (grp.Name == page)
                {
                    Load(item);
                    grp.Visibility = Visibility.Visible;
                }
                else
                {
                    grp.Visibility = Visibility.Hidden;
                }
            }
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            //chay sau loaded thi ap dung dc khi thuc hien lai. Loaded chay 1 lan
            StartUp.loc.IsFirstLoad = false;
            // StartUp.loc is shown again instead of being recreated, and the attached Closing
            // handler cancels the close and hides the window so it can be reopened.
            StartUp.loc.Visibility = Visibility.Visible;
            StartUp.loc.txtNgay_ct1.Focus();
            StartUp.loc.Closing += delegate (object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                StartUp.loc.Visibility = Visibility.Hidden;
            };
        }
        #endregion
    }
}
