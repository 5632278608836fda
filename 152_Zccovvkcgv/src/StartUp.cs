/*
 * Runs a period-end cost transfer screen. After a filter dialog, the first configured stored
 * procedure loads master rows and their detail rows, which are shown in a master/detail browse
 * window with extra toolbar and action buttons. Master rows are added, copied, edited and deleted
 * through the FrmPh dialog and written straight to dmgvkcph with SQL built from Fields. The action
 * buttons run further configured procedures that compute detail amounts, create, print and delete
 * the generated entries. Detail amounts can also be recomputed in memory by Updategtkc and pushed
 * back to dmgvkcct through a bulk copy into a temp table. All state lives in static fields shared
 * by every handler, so the setup in Run and Show must finish before any handler fires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using SmReport;
using SmDefine;
using Infragistics.Windows.Editors;
using System.Threading;
using Infragistics.Windows.DataPresenter;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using SmErrorLib;

namespace Zccovvkcgv
{
    /// <summary>
    /// Startup entry class for the screen: Run is the entry point, Show builds the browse window,
    /// and the static helpers below it serve the toolbar, key and action-button handlers.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row read in Run. Its bar/bar2, store_proc, VBrowse1/EBrowse1 and rep_file
        /// columns drive titles, procedure names, browse layouts and the print report.
        /// </summary>
        private static DataRow CommandInfo;
        public static FormBrowse2 oBrowse;
        public static DateTime M_ngay_ct0;
        public static DateTime Ngay_ct1;
        public static DateTime Ngay_ct2;
        public static Int32 Nam;
        public static Int32 Ky1;
        public static Int32 Ky2;
        public static String Ma_dvcs;
        public static Boolean IsCopy;
        /// <summary>
        /// Declared but not filled in this file; printing builds its own DataSet in Tinh_Inbt.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Replaced by a new command in Show. The helpers that run other procedures declare their
        /// own local cmd instead.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static Boolean isNew = true;
        public static Int32 M_ROUND = 0;
       
        /// <summary>
        /// Filter dialog, kept in a static field so it stays reachable while Show runs. Run closes
        /// it only after Show returns.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Procedure names from the store_proc column, split on '|'. Indexes 0 to 5 are used: 0
        /// loads the grid, 1 computes detail costs, 2 creates entries, 3 prints, 4 deletes entries,
        /// and 5 runs after each master insert or update. The command row must therefore supply at
        /// least six names.
        /// </summary>
        public static String[] Procedures;
        /// <summary>
        /// Two browse layout strings, split on '|'. Index 0 is passed to FormBrowse2 as the
        /// Vietnamese layout and index 1 as the English one.
        /// </summary>
        public static String[] arrFields;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_DONG_SO;
        /// <summary>
        /// Set by V_Moi, V_Copy, V_Sua and V_Xem before opening FrmPh. UploadData reads it to
        /// choose between UPDATE (Edit) and INSERT (any other value).
        /// </summary>
        public static ActionTask currActionTask = default(ActionTask);
        /// <summary>
        /// Column names split from Fields on the first insert or update, then reused for the rest
        /// of the session.
        /// </summary>
        public static String[] phFields = null;
        /// <summary>
        /// SQL text built lazily on first use and cached. An empty string means it has not been
        /// built yet.
        /// </summary>
        public static String InsertCommandText = "";
        public static String UpdateCommandText = "";
        /// <summary>
        /// Prefix for new stt_rec keys built by GetStt_rec. It is overwritten in Run from the
        /// M_WS_ID option.
        /// </summary>
        public static String Ws_id = "A";
        /// <summary>
        /// Cache behind the Dmpost property. It stays null until first read.
        /// </summary>
        public static DataTable _dmpost = null;
        public static Int32 M_User_Id = 0;

        /// <summary>
        /// Empty table that Tinh_Inbt appends to each print data set.
        /// </summary>
        public static DataTable tbinfo = new DataTable();
        /// <summary>
        /// Flag object bound by the he_so editor style's DataTrigger. It is true when the active
        /// master row has pp_kc "0", which makes he_so editable.
        /// </summary>
        public static EditModeBindingObject hseditmode = new EditModeBindingObject();
        /// <summary>
        /// Same kind of flag as hseditmode, but true when pp_kc is "3". It feeds the second editor
        /// style built in oBrowseCt_FieldLayoutInitialized.
        /// </summary>
        public static EditModeBindingObject tunhapeditmode = new EditModeBindingObject();
        /// <summary>
        /// Optional third table from the load procedure, sorted by loai_kc. UpdateStt uses it to
        /// look up display names for a pp_kc value.
        /// </summary>
        public static DataTable tblppkc = new DataTable();
        /// <summary>
        /// Reads system variables and the user, shows the filter dialog, and opens the browse only
        /// if the user confirms. Any exception from setup or from the browse session is passed to
        /// ErrorLog.CatchMessage rather than rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "Zccovvkcgv";
            try
            {

                // M_ngay_ct0 and M_NGAY_KY1 both come from the M_NGAY_KY1 system variable. This
                // one goes through Convert, the other through a direct cast.
                StartUp.M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

                Ws_id = SysObj.GetOption("M_WS_ID").ToString().Trim();
                // Convert.ToInt16 limits accepted user ids to the Int16 range, and a non-numeric
                // value throws into the catch below.
                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
                // A null result means the menu id has no command row. In that case Run ends
                // silently without showing anything.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartUp.Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    
                    // M_LAN "V" selects the bar column and any other language selects bar2.
                    // Cat_Dau is applied to both.
                    _frmLoc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();
                    // Cancelling the filter closes the dialog and returns before Procedures and
                    // arrFields are set, so Show never runs.
                    if (!_frmLoc.IsOK)
                    {
                        _frmLoc.Close();
                        return;
                    }

                    // Procedures and arrFields must be filled before Show, which indexes both
                    // straight away.
                    Procedures = CommandInfo["store_proc"].ToString().Split('|');
                    arrFields = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    // For English the layouts are taken from EBrowse1, replacing the VBrowse1
                    // split above.
                    if (M_LAN == "E")
                    {
                        arrFields = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    }
                    // Show blocks on the browse dialog, so the filter dialog is closed only after
                    // the browse window itself is closed.
                    Show();
                    _frmLoc.Close();
                }
               
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Loads the data, builds the master/detail browse with its toolbar, hotkeys and action
        /// buttons, then shows it modally. Show reads Ky1, Ky2, Nam, Ma_dvcs and IsCopy, none of
        /// which Run sets itself.
        /// </summary>
        private void Show()
        {
            // Procedures[0] must return at least two tables, master first and detail second, since
            // both are indexed without a count check.
            cmd = new SqlCommand(Procedures[0]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@IsCopy", SqlDbType.Bit).Value = IsCopy;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            // Sql.ExcuteReader returns the full DataSet. Tables[0] is the master list and
            // Tables[1] holds the detail rows for every master row.
            DataSet da = Sql.ExcuteReader(cmd);
            DataTable insheet = da.Tables[0];
            DataTable bandInsheet0 = da.Tables[1];
            // The third table is optional. When it is absent, tblppkc keeps its earlier value and
            // the empty Sort check in UpdateStt skips the name lookup.
            if (da.Tables.Count > 2)
            {
                tblppkc = da.Tables[2];
                // The sort key is loai_kc, so FindRows in UpdateStt matches a master row's pp_kc
                // against loai_kc.
                tblppkc.DefaultView.Sort = "loai_kc";
            }

            // Reads arrFields[0] and [1]; a layout string without a '|' leaves index 1 missing and
            // throws.
            String VBrowse = arrFields[0];
            String EBrowse = arrFields[1];

            // Master rows are listed by debit then credit account.
            insheet.DefaultView.Sort = "tk_no,tk_co";
            // stt_rec is the column master and detail rows share. The detail handlers below filter
            // detail rows by it too.
            oBrowse = new FormBrowse2(SysObj, insheet.DefaultView, bandInsheet0.DefaultView, VBrowse, EBrowse, "stt_rec");
            // Only the detail grid has editing hooks: EditModeEnded saves he_so/tien_tn edits, and
            // FieldLayoutInitialized sets the he_so editor style.
            oBrowse.frmBrw.oBrowseCt.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(oBrowseCt_EditModeEnded);
            oBrowse.frmBrw.oBrowseCt.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(oBrowseCt_FieldLayoutInitialized);
            oBrowse.frmBrw.oBrowse.RecordActivated += new EventHandler<RecordActivatedEventArgs>(oBrowse_RecordActivated);
            // The master grid itself is read-only. Master rows change only through the FrmPh
            // dialog.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
           
            // Sets the window title the same way as the filter dialog title, then hides the
            // built-in refresh, edit, detail, print, option and calculator buttons. The custom
            // buttons below take their place.
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            ((oBrowse.frmBrw.ToolBar.FindName("btnRefresh")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            ((oBrowse.frmBrw.ToolBar.FindName("btnEdit")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            ((oBrowse.frmBrw.ToolBar.FindName("btnDetail")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            ((oBrowse.frmBrw.ToolBar.FindName("btnPrint")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            ((oBrowse.frmBrw.ToolBar.FindName("btnOption")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
            ((oBrowse.frmBrw.ToolBar.FindName("btnCalculator")) as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            // Each custom button is paired with a FormBrowse2 key event that reaches the same V_
            // method. F4 is shared by New and Copy, with the modifier deciding in oBrowse_F4.
            ToolBarButton tlbbtnNew = new ToolBarButton();
            tlbbtnNew.Text = M_LAN.Equals("V") ? "Mới" : "New";
            tlbbtnNew.Text2 = M_LAN.Equals("V") ? "Mới" : "New";
            tlbbtnNew.Name = "btnMoi";
            tlbbtnNew.ToolTip = "F4";
            tlbbtnNew.ImagePath = @"Images\AddNew.png";
            tlbbtnNew.BorderBrush = null;
            tlbbtnNew.Click += new RoutedEventHandler(btnMoi_Click);
            // This single F4 subscription serves both New and Ctrl+F4 Copy; the copy button itself
            // has no key event of its own.
            oBrowse.F4 += new FormBrowse2.GridKeyUp_F4(oBrowse_F4);

            ToolBarButton tlbbtnCopy = new ToolBarButton();
            tlbbtnCopy.Text = "Copy";
            tlbbtnCopy.Text2 = "Copy";
            tlbbtnCopy.Name = "btnCopy";
            tlbbtnCopy.ToolTip = "Ctrl+F4";
            tlbbtnCopy.ImagePath = @"Images\Copy.png";
            tlbbtnCopy.BorderBrush = null;
            tlbbtnCopy.Click += new RoutedEventHandler(btnCopy_Click);

            ToolBarButton tlbbtnEdit = new ToolBarButton();
            tlbbtnEdit.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
            tlbbtnEdit.Text2 = M_LAN.Equals("V") ? "Sửa" : "Edit";
            tlbbtnEdit.Name = "btnSua";
            tlbbtnEdit.ToolTip = "F3";
            tlbbtnEdit.ImagePath = @"Images\Edit.png";
            tlbbtnEdit.BorderBrush = null;
            tlbbtnEdit.Click += new RoutedEventHandler(btnSua_Click);
            oBrowse.F3 += new FormBrowse2.GridKeyUp_F3(oBrowse_F3);

            ToolBarButton tlbbtnView = new ToolBarButton();
            tlbbtnView.Text = M_LAN.Equals("V") ? "Xem" : "View";
            tlbbtnView.Text2 = M_LAN.Equals("V") ? "Xem" : "View";
            tlbbtnView.Name = "btnView";
            tlbbtnView.ToolTip = "F2";
            tlbbtnView.ImagePath = @"Images\View.png";
            tlbbtnView.BorderBrush = null;
            tlbbtnView.Click += new RoutedEventHandler(btnXem_Click);
            oBrowse.F2 += new FormBrowse2.GridKeyUp_F2(oBrowse_F2);

            ToolBarButton tlbbtnDelete = new ToolBarButton();
            tlbbtnDelete.Text = M_LAN.Equals("V") ? "Xóa" : "Delete";
            tlbbtnDelete.Text2 = M_LAN.Equals("V") ? "Xóa" : "Delete";
            tlbbtnDelete.Name = "btnXoa";
            tlbbtnDelete.ToolTip = "F8";
            tlbbtnDelete.ImagePath = @"Images\Delete.png";
            tlbbtnDelete.BorderBrush = null;
            tlbbtnDelete.Click += new RoutedEventHandler(btnXoa_Click);
            oBrowse.F8 += new FormBrowse2.GridKeyUp_F8(oBrowse_F8);

            // If the tbReport toolbar is not found, the custom buttons are created but never
            // shown. The key events still work.
            ToolBar toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (toolBar != null)
            {
                // Explicit indexes 0 to 4 put the five custom buttons ahead of the toolbar's
                // existing items.
                toolBar.Items.Insert(0, tlbbtnNew);
                toolBar.Items.Insert(1, tlbbtnCopy);
                toolBar.Items.Insert(2, tlbbtnEdit);
                toolBar.Items.Insert(3, tlbbtnView);
                toolBar.Items.Insert(4, tlbbtnDelete);

            }

            // Queued at Background priority, this runs only once ShowDialog below starts the
            // dispatcher loop. By then the grid is laid out and can take focus.
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                oBrowse.frmBrw.oBrowse.Focus();
            }));

            //** Thêm Layout **//
            System.Windows.Controls.Grid gridContent = ((oBrowse.frmBrw.oBrowseCt.Parent as Panel).Parent as Panel).Parent as System.Windows.Controls.Grid;
            // Goes up three levels from the detail grid to the enclosing Grid and looks for its
            // DragDropBasicGridView child. The action bar is added only when that child exists.
            UIElement element = gridContent.Children.Cast<UIElement>().FirstOrDefault(x => x is DragDropBasicGridView);
            if (element != null)
            {
                // A fixed 49-pixel first row holds the action buttons. The star-sized second row
                // gets the rest of the height.
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(49);
                gridContent.RowDefinitions.Add(row1);

                RowDefinition row2 = new RowDefinition();
                row2.Height = new GridLength(1, GridUnitType.Star);
                gridContent.RowDefinitions.Add(row2);

                // Moves the existing grid view into row 1. The new StackPanel keeps the default
                // row 0.
                Grid.SetRow(element, 1);

                // The five action buttons each act on the active master row through their click
                // handlers.
                StackPanel StChoose = new StackPanel();
                StChoose.HorizontalAlignment = HorizontalAlignment.Left;
                StChoose.Orientation = Orientation.Horizontal;
                gridContent.Children.Add(StChoose);

                System.Windows.Controls.Button Btnget1 = new System.Windows.Controls.Button();
                Btnget1.Content = "Tính cpdd";
                Btnget1.Width = 100;
                Btnget1.Margin = new Thickness(12, 0, 0, 0);
                Btnget1.Click += new RoutedEventHandler(btnTinhCpdd_Click);
                Btnget1.Name = "btnTinh_cpdd";
                StChoose.Children.Add(Btnget1);

                System.Windows.Controls.Button Btnget2 = new System.Windows.Controls.Button();
                Btnget2.Content = "Tính giá trị kc";
                Btnget2.Width = 100;
                Btnget2.Margin = new Thickness(12, 0, 0, 0);
                Btnget2.Click += new RoutedEventHandler(btnTinhGtkc_Click);
                Btnget2.Name = "btnTinh_gtkc";
                StChoose.Children.Add(Btnget2);

                System.Windows.Controls.Button BtnCreate = new System.Windows.Controls.Button();
                BtnCreate.Content = "Tạo bt";
                BtnCreate.Width = 100;
                BtnCreate.Margin = new Thickness(12, 0, 0, 0);
                BtnCreate.Click += new RoutedEventHandler(btnTaobt_Click);
                BtnCreate.Name = "btnTaobt";
                StChoose.Children.Add(BtnCreate);

                System.Windows.Controls.Button BtnPrint = new System.Windows.Controls.Button();
                BtnPrint.Content = "In bt";
                BtnPrint.Width = 100;
                BtnPrint.Margin = new Thickness(12, 0, 0, 0);
                BtnPrint.Click += new RoutedEventHandler(btnInbt_Click);
                BtnPrint.Name = "btnInbt";
                StChoose.Children.Add(BtnPrint);

                System.Windows.Controls.Button BtnDel = new System.Windows.Controls.Button();
                BtnDel.Content = "Xóa bt";
                BtnDel.Width = 100;
                BtnDel.Margin = new Thickness(12, 0, 0, 0);
                BtnDel.Click += new RoutedEventHandler(btnXoabt_Click);
                BtnDel.Name = "btnXoabt";
                StChoose.Children.Add(BtnDel);
            }
            //** Hết thêm layout **//

            oBrowse.frmBrw.LanguageID = "ZccovvkcgvBrowse";

            // Modal. Every handler below runs while this call is open.
            oBrowse.ShowDialog();

        }

        /// <summary>
        /// Keeps the he_so edit flags in step with the selected master row. Filter rows are skipped
        /// because they carry no pp_kc cell.
        /// </summary>
        void oBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record is FilterRecord)
                return;
            // Example: pp_kc "0" sets hseditmode true and tunhapeditmode false; pp_kc "3" does the
            // reverse; any other value clears both.
            hseditmode.IsEditMode = (((e.Record as DataRecord).Cells["pp_kc"].Value).ToString().Trim() == "0");
            tunhapeditmode.IsEditMode = (((e.Record as DataRecord).Cells["pp_kc"].Value).ToString().Trim() == "3");
        }

        /// <summary>
        /// Builds numeric editor styles that are read-only by default and become editable when a
        /// bound flag object's IsEditMode is true. It runs whenever the detail grid builds its
        /// field layout.
        /// </summary>
        void oBrowseCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Mask for a signed number with 16 integer and 5 decimal places, formatted with the
            // thread's current culture.
            String maskCPF = "{double:-16.5}";

            // The base Setter makes the editor read-only. The DataTrigger below overrides it to
            // editable while hseditmode.IsEditMode is true.
            Style readonlyEditorStyle = new Style(typeof(XamNumericEditor));
            Setter maskProperty = new Setter(XamMaskedEditor.MaskProperty, maskCPF);
            Setter valueCulture = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter maskPromptChar = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            Setter setter = new Setter(ValueEditor.IsReadOnlyProperty, true);
            readonlyEditorStyle.Setters.Add(maskProperty);
            readonlyEditorStyle.Setters.Add(valueCulture);
            readonlyEditorStyle.Setters.Add(maskPromptChar);
            readonlyEditorStyle.Setters.Add(setter);
            // The trigger's binding source is the static hseditmode object. A change to its
            // IsEditMode, made in RecordActivated or Tinh_cpdd, flips the editor without
            // rebuilding the style.
            DataTrigger dataTrigger = new DataTrigger();
            Binding checkBinding = new Binding();
            checkBinding.Source = hseditmode;
            checkBinding.Path = new PropertyPath("IsEditMode");
            Setter canEditSetter = new Setter();
            canEditSetter.Property = ValueEditor.IsReadOnlyProperty;
            canEditSetter.Value = false;
            dataTrigger.Binding = checkBinding;
            dataTrigger.Value = true;
            dataTrigger.Setters.Add(canEditSetter);
            readonlyEditorStyle.Triggers.Add(dataTrigger);


            // Second style, built the same way as the first but bound to tunhapeditmode (pp_kc
            // "3").
            Style readonlyEditorStyle1 = new Style(typeof(XamNumericEditor));
            readonlyEditorStyle1.Setters.Add(maskProperty);
            readonlyEditorStyle1.Setters.Add(valueCulture);
            readonlyEditorStyle1.Setters.Add(maskPromptChar);
            readonlyEditorStyle1.Setters.Add(setter);
            dataTrigger = new DataTrigger();
            checkBinding = new Binding();
            checkBinding.Source = tunhapeditmode;
            checkBinding.Path = new PropertyPath("IsEditMode");
            canEditSetter = new Setter();
            canEditSetter.Property = ValueEditor.IsReadOnlyProperty;
            canEditSetter.Value = false;
            dataTrigger.Binding = checkBinding;
            dataTrigger.Value = true;
            dataTrigger.Setters.Add(canEditSetter);
            readonlyEditorStyle1.Triggers.Add(dataTrigger);


            XamDataGrid xamDataGrid = sender as XamDataGrid;
            // Only FieldLayouts[0]'s he_so field gets the first style, so he_so is editable only
            // while the active master row has pp_kc "0".
            xamDataGrid.FieldLayouts[0].Fields["he_so"].Settings.EditorStyle = readonlyEditorStyle;
        }

        /// <summary>
        /// Saves an edited he_so or tien_tn value straight to dmgvkcct. All other fields are
        /// ignored.
        /// </summary>
        void oBrowseCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            // The switch limits the field name to he_so or tien_tn. UpdateValue puts that name
            // directly into its SQL text.
            switch (e.Cell.Field.Name)
            {
                case "he_so":
                case "tien_tn":
                    break;
                default: return;
            }
            // The key comes from the active master row, not the edited detail row, because the
            // detail grid shows only that master's rows.
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            DataRowView view;
            DataRowView item;

            view = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView;

            item = e.Cell.Record.DataItem as DataRowView;
            // UpdateValue targets the detail row by stt_rec plus that row's ma_vv and tk_co.
            UpdateValue((view)["stt_rec"].ToString(), e.Cell.Field.Name, (item).Row);
            // AcceptChanges right after the database write, so the grid table does not keep the
            // edit as a pending change.
            item.DataView.Table.AcceptChanges();
        }

        /// <summary>
        /// Computes detail costs for the active master row. If entries already exist (status "2"),
        /// the user must confirm, and the entries are deleted before the new computation.
        /// </summary>
        private void btnTinhCpdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;
            DataView view0;
            DataRowView current;

            view0 = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            current = item.DataItem as DataRowView;
            // Status "2" is the ma_post value Tinh_Taobt writes once entries are created.
            if (current["status"].ToString().Trim() == "2")
            {
                if (
                    ExMessageBox.Show(
                        Convert.ToInt16(2065),
                        "Đã tạo bút toán, có tính lại không?",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                         MessageBoxResult.No) == MessageBoxResult.No)
                    return;
                // Deletes the created entries first and resets the status to ma_post "0".
                // Tinh_cpdd then repeats the closed-period check.
                Tinh_Xoabt(current);
            }
            // Also reached directly when status is not "2"; no confirmation is asked then.
            Tinh_cpdd(current);
        }

        /// <summary>
        /// Recomputes the transfer amounts on the existing detail rows. If entries already exist,
        /// it deletes them first through the fixed-name procedure in Xoa_btkc.
        /// </summary>
        private void btnTinhGtkc_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;
            DataView view0;
            DataRowView current;

            view0 = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            current = item.DataItem as DataRowView;
            if (current["status"].ToString().Trim() == "2")
            {
                if (
                    ExMessageBox.Show(
                        Convert.ToInt16(2065),
                        "Đã tạo bút toán, có tính lại không?",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                         MessageBoxResult.No) == MessageBoxResult.No)
                    return;
                // Xoa_btkc returns silently for a closed period. Tinh_gtkc then shows the
                // closed-period message itself.
                Xoa_btkc(current);
            }
            Tinh_gtkc(current);
        }

        /// <summary>
        /// Creates entries for the active master row. It needs at least one detail row and an open
        /// period.
        /// </summary>
        private void btnTaobt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            // Detail rows from a cost computation must exist before entries can be created.
            if (!(oBrowse.frmBrw.oBrowseCt.Records.Any()))
                return;

            // The period start Ngay_ct1 is compared with the book-closing date M_NGAY_DONG_SO.
            // Example: closing date 31 Mar and Ngay_ct1 1 Mar blocks the action, while Ngay_ct1 1
            // Apr passes.
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(320),
                "Số liệu đã được khoá sổ không thể kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }

            DataView view0;
            DataRowView current;

            view0 = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            current = item.DataItem as DataRowView;
           
            // Tinh_Taobt repeats the closed-period check after its account check.
            Tinh_Taobt(current);
        }

        /// <summary>
        /// Prints the entries of the active master row. There is no period or status check here.
        /// </summary>
        private void btnInbt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            DataView view0;
            DataRowView current;

            view0 = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            current = item.DataItem as DataRowView;

            Tinh_Inbt(current);
        }

        /// <summary>
        /// Deletes the created entries for the active master row and clears its detail rows from
        /// the grid, after a closed-period check and a confirmation.
        /// </summary>
        private void btnXoabt_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            // Checked here before the confirmation prompt, so the user is not asked to confirm an
            // action that Tinh_Xoabt would refuse anyway.
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(322),
                "Số liệu đã được khoá sổ không thể xóa kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }

            DataView view0;
            DataRowView current;

            view0 = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            current = item.DataItem as DataRowView;

            if (ExMessageBox.Show(
                Convert.ToInt16(1530),
                "Có chắc chắn xóa không?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Removes the entries on the server and resets the status. The local loop below drops
            // the detail rows that belong to this stt_rec.
            Tinh_Xoabt(current);
            string stt_rec = current["stt_rec"].ToString();
            // Rows are collected with ToArray first because removing rows while enumerating the
            // Rows collection would invalidate the enumeration.
            DataView view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            var rows = view.Table.Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == stt_rec).ToArray();
            foreach (DataRow row in rows)
            {
                view.Table.Rows.Remove(row);
            }
            // Commits the removals in the local table so they are not kept as pending deletes.
            view.Table.AcceptChanges();


            ExMessageBox.Show(
                Convert.ToInt16(2014),
                "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Maps F2, F3, F4 and F8 to view, edit, new and delete. Other keys are left alone, and
        /// e.Handled is never set.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                V_Xem();
            }
            else if (e.Key == Key.F3)
            {
                V_Sua();
            }
            else if (e.Key == Key.F4)
            {
                V_Moi();
            }
            else if (e.Key == Key.F8)
            {
                V_Xoa();
            }
            else
            {
                return;
            }
        }
        private static void btnCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Copy();
        }
        private static void btnSua_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Sua();
        }
        private static void btnXem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Xem();
        }
        private static void btnMoi_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Moi();
        }

        private static void btnXoa_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Xoa();
        }

        /// <summary>
        /// Adds a master row. The user edits a detached row from a cloned table; only after OK is
        /// the row inserted in the database and then copied into the browse table.
        /// </summary>
        public static void V_Moi()
        {
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            // Clone copies the schema only, so the dialog edits a row the grid cannot see until it
            // is saved.
            DataTable tblClone = dv.Table.Clone();

            // AddNew on the clone's view gives a pending row whose columns FrmPh binds to.
            DataRowView manItem = tblClone.DefaultView.AddNew();
            currActionTask = ActionTask.Add;
            FrmPh _frmph = new FrmPh();
            _frmph.Title = M_LAN.Equals("V") ? "Them but toan" : "Add new entry";
            // Defaults for a new entry: pp_kc "0", which makes he_so editable, kc_theo_dt_ck "0",
            // the filter's Ma_dvcs and document code PK7.
            manItem["pp_kc"] = "0";
            manItem["kc_theo_dt_ck"] = "0";
            manItem["ma_dvcs"] = Ma_dvcs;
            manItem["ma_ct"] = "PK7";
            _frmph.DataContext = manItem;
            _frmph.ShowDialog();

            // Cancelling FrmPh discards the cloned row, and nothing reaches the database.
            if (_frmph.IsOk)
            {
                UploadData(manItem);
                // UploadData has already set stt_rec, nam, ky, ngay_ct and the audit columns, so
                // the copied values include them.
                dv.Table.Rows.Add(manItem.Row.ItemArray);
                
                // Renumbering is deferred so it runs after the grid has created a record for the
                // new row, since UpdateStt walks the grid records rather than the table.
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(delegate
                {
                    StartUp.UpdateStt(dv.Table);
                }), DispatcherPriority.Background);

            }

        }
        /// <summary>
        /// Like V_Moi, but the new row starts as a copy of the active master row.
        /// </summary>
        public static void V_Copy()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            DataRowView current = item.DataItem as DataRowView;
            DataTable tblClone = dv.Table.Clone();

            DataRowView manItem = tblClone.DefaultView.AddNew();
            // Copies every column, stt_rec included. InsertData replaces stt_rec with a fresh key
            // before the insert.
            manItem.Row.ItemArray = current.Row.ItemArray;
            // Clears the status and action names so the copy starts without created entries.
            manItem["status"] = "";
            manItem["ten_act"] = "";
            manItem["ten_act2"] = "";
            currActionTask = ActionTask.Copy;
            FrmPh _frmph = new FrmPh();
            _frmph.Title = M_LAN.Equals("V") ? "Them but toan" : "Add new entry";
            _frmph.DataContext = manItem;
            _frmph.ShowDialog();

            if (_frmph.IsOk)
            {
               
                // currActionTask is Copy, so UploadData takes its insert branch.
                UploadData(manItem);
                dv.Table.Rows.Add(manItem.Row.ItemArray);

                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(delegate
                {
                    StartUp.UpdateStt(dv.Table);
                }), DispatcherPriority.Background);
                
            }

        }

        /// <summary>
        /// Edits the active master row through a detached copy. It is refused while the row still
        /// has detail rows.
        /// </summary>
        public static void V_Sua()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            // The detail grid shows the active master's rows, so any record here means computed
            // data exists and must be deleted first.
            if (oBrowse.frmBrw.oBrowseCt.Records.Any())
            {
                    ExMessageBox.Show(
                       Convert.ToInt16(3022),
                       "Đã có phát sinh chi tiết, phải xóa bút toán trước!",
                      MessageBoxButton.OK,
                      MessageBoxImage.Asterisk);
                    return;
            }

            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataRowView current = item.DataItem as DataRowView;
            DataTable tblClone = dv.Table.Clone();
            DataRowView manItem = tblClone.DefaultView.AddNew();
            // The dialog edits a copy, so cancelling leaves the grid row unchanged.
            manItem.Row.ItemArray = current.Row.ItemArray;

            currActionTask = ActionTask.Edit;
            FrmPh _frmph = new FrmPh();
            _frmph.Title = M_LAN.Equals("V") ? "Sua but toan" : "Edit entry";
            _frmph.DataContext = manItem;
            _frmph.ShowDialog();


            if (_frmph.IsOk)
            {
                UploadData(manItem);
                // Writes the saved values back onto the original grid row only after the database
                // update succeeds.
                current.Row.ItemArray = manItem.Row.ItemArray;
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(delegate
                {
                    StartUp.UpdateStt(dv.Table);
                }), DispatcherPriority.Background);

            }
        }

        /// <summary>
        /// Opens FrmPh on a copy of the active row with currActionTask set to View. Nothing is
        /// saved afterwards.
        /// </summary>
        public static void V_Xem()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataRowView current = item.DataItem as DataRowView;
            DataTable tblClone = dv.Table.Clone();
            DataRowView manItem = tblClone.DefaultView.AddNew();
            manItem.Row.ItemArray = current.Row.ItemArray;

            currActionTask = ActionTask.View;
            FrmPh _frmph = new FrmPh();
            _frmph.Title = M_LAN.Equals("V") ? "Xem but toan" : "View entry";
            _frmph.DataContext = manItem;
            _frmph.ShowDialog();
        }
        /// <summary>
        /// Deletes the active master row after confirmation. It is refused while detail rows exist.
        /// </summary>
        public static void V_Xoa()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord is FilterRecord)
                return;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;

            DataRecord item = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (item == null || item.RecordType != RecordType.DataRecord)
                return;

            if (oBrowse.frmBrw.oBrowseCt.Records.Any())
            {
                ExMessageBox.Show(
                   Convert.ToInt16(3022),
                   "Đã có phát sinh chi tiết, phải xóa bút toán trước!",
                  MessageBoxButton.OK,
                  MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(
               Convert.ToInt16(1530),
               "Có chắc chắn xóa không?",
               MessageBoxButton.YesNo,
               MessageBoxImage.Question,
              MessageBoxResult.No) == MessageBoxResult.No)
                return;


            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataRowView current = item.DataItem as DataRowView;

            if (current == null)
                return;

            // Deletes from the database first. The row is removed from the grid table only if no
            // exception was thrown.
            DeleteData(current);

            // The removal is not followed by AcceptChanges, so the deletion stays pending in the
            // local table.
            dv.Table.Rows.Remove(current.Row);

            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(delegate
            {
                StartUp.UpdateStt(dv.Table);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Same F-key mapping as frmBrw_PreviewKeyDown, for the detail grid.
        /// </summary>
        private static void oBrowseCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                V_Xem();
            }
            else if (e.Key == Key.F3)
            {
                V_Sua();
            }
            else if (e.Key == Key.F4)
            {
                V_Moi();
            }
            else if (e.Key == Key.F8)
            {
                V_Xoa();
            }
            else
            {
                return;
            }
        }

        private static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }

        private static void oBrowse_F2(object sender, EventArgs e)
        {
            V_Xem();
        }

        private static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }


        /// <summary>
        /// Ctrl+F4 copies and plain F4 adds. F4 with any other modifier, such as Shift or
        /// Ctrl+Shift, does nothing.
        /// </summary>
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                V_Copy();
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
                V_Moi();
        }

       

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Renumbers stt in the grid's current display order, starting at 1. It refreshes the
        /// method names from tblppkc only when the table has pp_kc and ten_kc columns and tblppkc
        /// is sorted.
        /// </summary>
        public static void UpdateStt(DataTable data)
        {
            // rec.Index follows the grid's current order, so stt follows the visible sort, not the
            // table's row order.
            foreach (DataRecord rec in oBrowse.frmBrw.oBrowse.Records)
            {
                DataRowView manItem = rec.DataItem as DataRowView;
                manItem["stt"] = rec.Index + 1;
                if (data.Columns.Contains("pp_kc") && data.Columns.Contains("ten_kc") && tblppkc.DefaultView.Sort != "")
                {
                    // FindRows searches tblppkc on its sort key loai_kc. A pp_kc value of "2"
                    // therefore takes its names from the first tblppkc row whose loai_kc is "2".
                    DataRowView[] rows = tblppkc.DefaultView.FindRows(manItem["pp_kc"].ToString().Trim());
                    if (rows.Length > 0)
                    {
                        manItem["ten_kc"] = rows[0]["ten_kc_brw"];
                        manItem["ten_kc2"] = rows[0]["ten_kc_brw2"];
                    }
                }
            }
        }

        /// <summary>
        /// Stamps audit columns and routes the row to UpdateData for Edit, or to InsertData for Add
        /// and Copy.
        /// </summary>
        private static void UploadData(DataRowView item)
        {
            // Edit touches only the last-change columns, so the creation columns date0, time0 and
            // user_id0 keep their original values.
            if (currActionTask == ActionTask.Edit)
            {
                item["date"] = DateTime.Now;
                item["time"] = (DateTime.Now).ToString("HH:mm:ss");
                item["user_id"] = SysObj.UserInfo.Rows[0]["user_id"];
                item["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];
                UpdateData(item);
            }
            else
            {
                // user_name and user_name0 are not in Fields. They reach only the grid row, not
                // the INSERT or UPDATE.
                item["date"] = DateTime.Now;
                item["time"] = (DateTime.Now).ToString("HH:mm:ss");
                item["user_id"] = SysObj.UserInfo.Rows[0]["user_id"];
                item["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];
                item["date0"] = DateTime.Now;
                item["time0"] = (DateTime.Now).ToString("HH:mm:ss");
                item["user_id0"] = SysObj.UserInfo.Rows[0]["user_id"];
                item["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"];
                InsertData(item);
            }

        }

        /// <summary>
        /// Comma-separated column list shared by the INSERT and UPDATE builders. Every name must
        /// exist as a column in dmgvkcph and in the master DataTable, since item[field] is read for
        /// each one.
        /// </summary>
        public static String Fields
        {
            get
            {
                String _fields = "nam,ky,stt_rec,ten_bt,ten_bt2,tk_no,tk_co,tk_dt,pp_kc,kc_theo_dt_ck,ma_dvcs,ma_qs,ngay_ct,so_ct,so_ct_num,date,time,user_id,date0,time0,user_id0";

                return _fields;
            }
        }

        /// <summary>
        /// Inserts a master row into dmgvkcph with a fresh stt_rec, then runs Procedures[5] for the
        /// new key.
        /// </summary>
        private static void InsertData(DataRowView item)
        {
            // phFields is cached statically, so the split happens once per session.
            if (phFields == null)
                phFields = Fields.Split(',');
            // Example of the built text: INSERT INTO dmgvkcph(nam,ky,stt_rec,...)
            // VALUES(@nam,@ky,@stt_rec,...). The parameter names come in the same order as Fields.
            if (InsertCommandText == "")
            {

                InsertCommandText = "INSERT INTO dmgvkcph(" + Fields + ")";
                InsertCommandText += " VALUES(" + string.Join(",", phFields.Select(x => "@" + x).ToArray()) + ")";
            }
            // The key is read from the current maximum right before the insert, so two
            // workstations sharing a Ws_id could be given the same value.
            string stt_rec = GetStt_rec();
            item["stt_rec"] = stt_rec;
            item["nam"] = Nam;
            // The row is always stored under the closing period Ky2 and the end date Ngay_ct2,
            // whatever the dialog held.
            item["ky"] = Ky2;
            item["ngay_ct"] = Ngay_ct2;
            SqlCommand cmd = new SqlCommand(InsertCommandText);
            foreach (string field in phFields)
            {
                // Values are passed as typed SqlParameters. A null in a row cell is DBNull.Value
                // in a DataRowView, so it is sent as a SQL NULL.
                cmd.Parameters.Add(new SqlParameter("@" + field, item[field]));
            }
            Sql.ExcuteNonQuery(cmd);
            // Runs after the insert has committed, so the procedure sees the new row.
            Update_cthhd(stt_rec);
        }

        /// <summary>
        /// Updates a master row by stt_rec, leaving its key and period columns unchanged, then runs
        /// Procedures[5].
        /// </summary>
        private static void UpdateData(DataRowView item)
        {
            if (phFields == null)
                phFields = Fields.Split(',');

            // These columns are left out of SET: stt_rec identifies the row, and nam and ky keep
            // the period the row was inserted under.
            string[] notupdatefields = new string[]{"stt_rec",
            "nam",
            "ky"};

            // Example of the built text: UPDATE dmgvkcph SET ten_bt = @ten_bt, ten_bt2 = @ten_bt2,
            // ... WHERE stt_rec = @stt_rec.
            if (UpdateCommandText == "")
            {
                UpdateCommandText = string.Join(",",
                 phFields.Where(a =>
                 !notupdatefields.Any(b => b == a))
                 .Select(x => string.Format("{0} = @{0}", x)).ToArray());
                UpdateCommandText = "UPDATE dmgvkcph SET " + UpdateCommandText + " WHERE stt_rec = @stt_rec";

            }
            SqlCommand cmd = new SqlCommand(UpdateCommandText);
            foreach (string field in phFields)
            {
                if (!notupdatefields.Any(a => a == field))

                    cmd.Parameters.Add(new SqlParameter("@" + field, item[field]));
            }
            // Added separately because the loop above skips stt_rec. It is needed only for the
            // WHERE clause.
            cmd.Parameters.Add(new SqlParameter("@stt_rec", item["stt_rec"]));
            Sql.ExcuteNonQuery(cmd);
            Update_cthhd(item["stt_rec"].ToString());
        }

        /// <summary>
        /// Deletes only the master row in dmgvkcph. Its detail rows are not touched here, which is
        /// why V_Xoa refuses while any are shown.
        /// </summary>
        private static void DeleteData(DataRowView item)
        {
            if (item == null)
                return;
            string stt_rec = item["stt_rec"].ToString();
            Sql.ExcuteNonQuery(new SqlCommand("DELETE dmgvkcph WHERE stt_rec = @stt_rec")
            {
                Parameters ={
                                {"@stt_rec",stt_rec}
                                    }
            });
        }

        /// <summary>
        /// Runs Procedures[1] for one master row and replaces that row's detail rows in the grid
        /// with the procedure's result.
        /// </summary>
        private static void Tinh_cpdd(DataRowView item)
        {
            // Same closed-period rule as the button handlers, so every path to this computation is
            // checked.
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(320),
                "Số liệu đã được khoá sổ không thể kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }
            string stt_rec = item["stt_rec"].ToString();
            SqlCommand cmd = new SqlCommand(Procedures[1]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            // The procedure's first table is taken as the new detail rows for this stt_rec.
            DataSet da = Sql.ExcuteReader(cmd);
            DataView view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            // Existing detail rows for this key are removed first, so the merge below adds the new
            // set instead of mixing it with old rows.
            var rows = view.Table.Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == stt_rec).ToArray();
            foreach (DataRow row in rows)
            {
                view.Table.Rows.Remove(row);
            }
            // preserveChanges true keeps local pending edits on matching keys.
            // MissingSchemaAction.Ignore drops result columns the grid table lacks.
            view.Table.Merge(da.Tables[0],true,MissingSchemaAction.Ignore);
            view.Table.AcceptChanges();
            // The active record does not change here, so RecordActivated will not fire. The flags
            // are set directly from this row's pp_kc instead.
            hseditmode.IsEditMode = (item["pp_kc"].ToString().Trim() == "0");
            tunhapeditmode.IsEditMode = (item["pp_kc"].ToString().Trim() == "3");
            ExMessageBox.Show(
                Convert.ToInt16(2014),
                "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Recomputes tien_kc and tien_sau_kc on the local detail rows of one master row and writes
        /// those columns back to dmgvkcct. No stored procedure is involved.
        /// </summary>
        private static void Tinh_gtkc(DataRowView item)
        {
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(320),
                "Số liệu đã được khoá sổ không thể kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }
            String stt_rec = item["stt_rec"].ToString();
            // pp_kc is passed untrimmed; Updategtkc's switch needs an exact "0", "1" or "2".
            String pp_kc = item["pp_kc"].ToString();

            DataView view = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            // Works on all detail rows for this key in the grid table, not only the visible ones.
            var rows = view.Table.Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == stt_rec).ToArray();
            if (rows.Length > 0)
            {
                // Updates the DataRow objects in place, so the grid shows the new amounts before
                // the upload.
                Updategtkc(stt_rec,pp_kc, rows);
                // CopyToDataTable gives the bulk copy a standalone table with the same columns.
                Uploadgtkc(rows.CopyToDataTable());
                view.Table.AcceptChanges();
            }
            ExMessageBox.Show(
                Convert.ToInt16(2014),
                "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Runs Procedures[2] to create the entries, then marks the row as posted by copying the
        /// ma_post "2" entry from Dmpost.
        /// </summary>
        private static void Tinh_Taobt(DataRowView item)
        {
            if (!CheckTk(item["tk_no"].ToString().Trim(),item["tk_co"].ToString().Trim()))
                return;
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(320),
                "Số liệu đã được khoá sổ không thể kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }
            string stt_rec = item["stt_rec"].ToString();
            SqlCommand cmd = new SqlCommand(Procedures[2]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            // Nothing is read back. The status is set locally and assumes the procedure succeeded.
            Sql.ExcuteNonQuery(cmd);
            // Relies on Dmpost holding a ma_post "2" row. The same lookup with "0" is used after
            // entries are deleted.
            DataRow row = Dmpost.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_post"].ToString().Trim()=="2");
            item["status"] = row["ma_post"];
            item["ten_post"] = row["ten_post"];
            item["ten_post2"] = row["ten_post2"];
            item["ten_act"] = row["ten_act"];
            item["ten_act2"] = row["ten_act2"];
            ExMessageBox.Show(
                Convert.ToInt16(2014),
                "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Runs Procedures[3] for one master row and previews the report named by the rep_file
        /// column.
        /// </summary>
        private static void Tinh_Inbt(DataRowView item)
        {
            string stt_rec = item["stt_rec"].ToString();
            SqlCommand cmd = new SqlCommand(Procedures[3]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            DataSet da = Sql.ExcuteReader(cmd);
            // Adds a copy because a DataTable can belong to only one DataSet. The copy leaves
            // tbinfo free to be added again on the next print.
            da.Tables.Add(tbinfo.Copy());
            // The report gets the procedure's tables plus the tbinfo copy as its last table.
            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(),0);
            rm.Preview(da);

        }

        /// <summary>
        /// Runs Procedures[4] to delete the created entries and resets the row status to Dmpost's
        /// ma_post "0" entry. A closed period stops it with a message.
        /// </summary>
        private static void Tinh_Xoabt(DataRowView item)
        {
            if (Ngay_ct1 < M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(
                Convert.ToInt16(322),
                "Số liệu đã được khoá sổ không thể xóa kết chuyển giá vốn!",
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
                return;
            }
            string stt_rec = item["stt_rec"].ToString();
            // Unlike Xoa_btkc, the procedure name comes from configuration, at index 4.
            SqlCommand cmd = new SqlCommand(Procedures[4]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            Sql.ExcuteNonQuery(cmd);
            // The status goes back to "0", so the cost and transfer buttons stop asking for
            // confirmation.
            DataRow row = Dmpost.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "0");
            item["status"] = row["ma_post"];
            item["ten_post"] = row["ten_post"];
            item["ten_post2"] = row["ten_post2"];
            item["ten_act"] = row["ten_act"];
            item["ten_act2"] = row["ten_act2"];
        }
        
        /// <summary>
        /// Deletes entries before a transfer-value recomputation through a fixed procedure name,
        /// then resets the status to "0". A closed period makes it return without a message.
        /// </summary>
        private static void Xoa_btkc(DataRowView item)
        {
            // Returns silently here; the caller Tinh_gtkc shows the closed-period message.
            if (Ngay_ct1 < M_NGAY_DONG_SO)
                return;
            string stt_rec = item["stt_rec"].ToString();
            // This procedure name is fixed in code rather than taken from Procedures.
            SqlCommand cmd = new SqlCommand("Zccovvkcgv_tinh_xoakc");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Ky1", SqlDbType.Int).Value = Ky1;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = Ky2;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Nam;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = SysObj.UserInfo.Rows[0]["user_id"];
            Sql.ExcuteNonQuery(cmd);
            DataRow row = Dmpost.Rows.Cast<DataRow>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "0");
            item["status"] = row["ma_post"];
            item["ten_post"] = row["ten_post"];
            item["ten_post2"] = row["ten_post2"];
            item["ten_act"] = row["ten_act"];
            item["ten_act2"] = row["ten_act2"];
        }

        /// <summary>
        /// Runs Procedures[5] with only the master key after each insert or update.
        /// </summary>
        private static void Update_cthhd(string stt_rec)
        {

            SqlCommand cmd = new SqlCommand(Procedures[5]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Writes one detail column to dmgvkcct. The row is found by master key plus the detail
        /// row's ma_vv and tk_co.
        /// </summary>
        private static void UpdateValue(string stt_rec,string fieldname, DataRow r)
        {
            string ma_vv = r["ma_vv"].ToString();
            string tk_co = r["tk_co"].ToString();
            // The field name goes into the SQL text. The only caller limits it to he_so or
            // tien_tn. Example: UPDATE dmgvkcct SET he_so = @he_so WHERE stt_rec = @Stt_rec AND
            // ma_vv = @Ma_vv AND tk_co = @Tk_co.
            string sql = string.Format("UPDATE dmgvkcct SET {0} = @{0}", fieldname);
            sql += " WHERE stt_rec = @Stt_rec AND ma_vv = @Ma_vv AND tk_co = @Tk_co";
            SqlCommand cmd = new SqlCommand(sql);
            // The value keeps its .NET type, so SqlParameter infers the SQL type from it.
            cmd.Parameters.Add(new SqlParameter(string.Format("@{0}",fieldname), r[fieldname]));
            cmd.Parameters.Add("@Stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = ma_vv;
            cmd.Parameters.Add("@Tk_co", SqlDbType.NVarChar).Value = tk_co;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Computes the transfer amount and the remaining cost for each detail row from the row's
        /// amounts and the method code pp_kc, rounding to M_ROUND decimals.
        /// </summary>
        private static void Updategtkc(string stt_rec,string pp_kc, DataRow[] rows)
        {
            // This local copy of the M_ROUND setting hides the static M_ROUND field inside this
            // method.
            var M_ROUND = Convert.ToInt32(Sys.Var["M_ROUND"]);
            decimal tien_cp = 0;
            decimal tien_dt = 0;
            decimal tien_vv = 0;
            decimal tien_dt_vv = 0;
            decimal tien_tn = 0;
            decimal tien_kc = 0;
            decimal tien_sau_kc = 0;
            decimal he_so = 0;
            // tien_kc is reset each iteration. A row with no manual amount and a pp_kc other than
            // "0", "1" or "2" therefore transfers 0 and keeps its full cost.
            foreach (DataRow row in rows)
            {
                tien_kc = 0;
                he_so = Sys.Data.ToDec(row["he_so"]);
                tien_cp = Sys.Data.ToDec(row["tien_cp"]);
                tien_dt = Sys.Data.ToDec(row["tien_dt"]);
                tien_vv = Sys.Data.ToDec(row["tien_vv"]);
                tien_dt_vv = Sys.Data.ToDec(row["tien_dt_vv"]);
                tien_tn = Sys.Data.ToDec(row["tien_tn"]);
                // A positive manual amount tien_tn overrides every method. Example: tien_tn 250
                // gives tien_kc 250 even when tien_cp is 100, so tien_sau_kc becomes -150.
                if (tien_tn > 0)
                {
                    tien_kc = tien_tn;
                }
                else
                {
                    switch (pp_kc)
                    {
                        // Method "0" scales cost by the coefficient. Example: tien_cp 1000 and
                        // he_so 0.3 give tien_kc 300.
                        case "0":
                            tien_kc = tien_cp * he_so;
                            break;
                        // Method "1" caps the transfer at revenue. Example: tien_cp 1000 and
                        // tien_dt 800 give 800; tien_cp 600 gives 600.
                        case "1":
                            if (tien_cp > tien_dt)
                                tien_kc = tien_dt;
                            else
                                tien_kc = tien_cp;
                            break;
                        // Method "2" caps the transfer at revenue scaled by tien_dt_vv / tien_vv.
                        // Example: tien_dt 500, tien_dt_vv 200 and tien_vv 1000 give tt 100, so
                        // tien_cp 300 transfers 100.
                        case "2":
                            decimal tt = 0;
                            // When tien_vv is zero, tt stays 0. Any positive cost then transfers
                            // 0, avoiding a division by zero.
                            if (tien_vv != 0)
                                tt = tien_dt*tien_dt_vv/tien_vv;
                            if (tien_cp > tt)
                                tien_kc = tt;
                            else
                                tien_kc = tien_cp;
                            break;
                    }
                }
                // Cost and transfer are both rounded before subtracting. Example with M_ROUND 0:
                // 1000.4 - 300.6 becomes 1000 - 301 = 699.
                tien_cp = SysFunc.Round(tien_cp, M_ROUND);
                tien_kc = SysFunc.Round(tien_kc, M_ROUND);
                tien_sau_kc = tien_cp - tien_kc;
                row["tien_kc"] = tien_kc;
                row["tien_sau_kc"] = tien_sau_kc;
            }
        }
        /// <summary>
        /// Writes tien_kc, tien_sau_kc, he_so and tien_tn back to dmgvkcct in bulk. Rows are loaded
        /// into a temp table and joined to the real table on stt_rec, ma_vv and tk_co.
        /// </summary>
        private static void Uploadgtkc(DataTable tbl)
        {
            // One open connection is used for every step. The local temp table exists only in that
            // connection's session, so the bulk copy and the UPDATE must share it.
            SqlConnection Conn = GetConnection();
            try
            {
            string tableName = "dmgvkcct";
            string Fields = "stt_rec,ma_vv,tk_co,tien_kc,tien_sau_kc,he_so,tien_tn";

            // SELECT ... INTO with WHERE 1=0 creates #dmgvkcct empty, with the seven columns typed
            // as in dmgvkcct. Example: Select stt_rec,...,tien_tn Into [#dmgvkcct] From [dmgvkcct]
            // Where 1=0.
            String sql = string.Format("Select {0} Into [#{1}] From [{1}] Where 1=0", Fields, tableName);
 
            SqlCommand sqlCmd = new SqlCommand(sql, Conn);
            try
            {
                // CommandTimeout is in seconds, so this allows 9,000,000 seconds.
                sqlCmd.CommandTimeout = 9 * 1000 * 1000;
                sqlCmd.ExecuteNonQuery();
            }
            finally
            {
                if (sqlCmd != null)
                    sqlCmd.Dispose();
            }
 
            // Rows are sent in batches of 100 into the temp table. The bulk copy timeout is also
            // in seconds.
            using (SqlBulkCopy s = new SqlBulkCopy(Conn))
            {
                s.BatchSize = 100;
                s.BulkCopyTimeout = 9 * 1000 * 1000;
                string chuyentutablenay = string.Format("[#{0}]", tableName);
                string vaotablenay;
                // Each column is mapped to the same name, so tbl must contain all seven columns;
                // extra source columns are ignored.
                foreach (String Field in Fields.Split(','))
                    s.ColumnMappings.Add(vaotablenay = Field, vaotablenay);
                s.DestinationTableName = chuyentutablenay;
                s.WriteToServer(tbl);
            }
 
            // Only rows matching all three key columns are updated. Temp rows with no match in
            // dmgvkcct change nothing.
            sql = @"UPDATE a SET tien_kc = b.tien_kc, tien_sau_kc = b.tien_sau_kc, he_so = b.he_so, tien_tn = b.tien_tn 
                            FROM dmgvkcct a JOIN #dmgvkcct b ON a.stt_rec = b.stt_rec AND a.ma_vv = b.ma_vv AND a.tk_co = b.tk_co";
            sqlCmd = new SqlCommand(sql, Conn);
            try
            {
                sqlCmd.CommandTimeout = 9 * 1000 * 1000;
                sqlCmd.ExecuteNonQuery();
            }
            finally
            {
                if (sqlCmd != null)
                    sqlCmd.Dispose();
            }
            }
            finally
            {
                // Disposing the connection ends the session, and SQL Server drops #dmgvkcct with
                // it.
                Conn.Dispose();
            }
        }
        /// <summary>
        /// Returns an already opened connection. The caller owns it and must dispose it, as
        /// Uploadgtkc does.
        /// </summary>
        private static SqlConnection GetConnection()
        {
            SqlConnection Conn = new SqlConnection(SysObj.M_ConnectString);
            Conn.Open();

            return Conn;
        }

        /// <summary>
        /// Builds the next key as Ws_id + "PK7" + a seven-digit counter from the current maximum of
        /// this Ws_id's keys in dmgvkcph. With a one-character Ws_id such as "A", "APK70000041"
        /// becomes "APK70000042".
        /// </summary>
        private static string GetStt_rec()
        {
            string stt_rec = "";
            int stt_rec0 = 0;
            SqlCommand maxCmd = new SqlCommand("SELECT MAX(stt_rec) FROM dmgvkcph WHERE stt_rec LIKE @Prefix");
            maxCmd.Parameters.Add("@Prefix", SqlDbType.VarChar).Value = Ws_id + "PK7%";
            object obj = Sql.ExcuteScalar(maxCmd);
            // No existing key for this prefix gives the first number. Example: Ws_id "A" gives
            // "APK70000001".
            if (obj == null || obj == DBNull.Value)
                return string.Format("{0}PK7{1:0000000}", Ws_id, stt_rec0 + 1);
            else
            {
                stt_rec = obj.ToString();
                // Offset 4 skips a one-character Ws_id plus "PK7". Only the counter digits are
                // left to parse.
                stt_rec = stt_rec.Substring(4);
                // If parsing fails, TryParse leaves stt_rec0 at 0, so the next key is numbered
                // 0000001 again.
                Int32.TryParse(stt_rec, out stt_rec0);
                stt_rec = string.Format("{0}PK7{1:0000000}", Ws_id, stt_rec0 + 1);
                return stt_rec;
            }
        }
        /// <summary>
        /// Posting-status rows for document code PK7, read once and cached for the session.
        /// Tinh_Taobt, Tinh_Xoabt and Xoa_btkc copy status names from it.
        /// </summary>
        public static DataTable Dmpost
        {
            get
            {
                if (_dmpost != null)
                    return _dmpost;

                // CopyToDataTable throws when the filter matches no rows, so DmPostInfo must hold
                // PK7 entries.
                _dmpost = SysObj.DmPostInfo.Select("ma_ct = 'PK7'").CopyToDataTable();

                return _dmpost;
            }
        }

        public static Boolean CheckTk(string tk_no, string tk_co)
        {
            return true;
        }
    }
}
