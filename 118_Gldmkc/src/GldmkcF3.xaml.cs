/*
 * A WPF dialog edits one record, which is held as the first row of the DataTable set as
 * DataContext, and lets the user tick projects from dmvv that are linked to it in dmkcvv. When the
 * window loads, LoadForm sets defaults, applies the edit or view state and fills in the labels for
 * the current loai_kc. OK checks the name, both accounts and two optional caller-supplied
 * delegates, then runs SaveDsvv, sets bIsOK and closes, and ShowDialog returns that flag. The
 * project list is loaded on first use into dtDsvv; Chonvv shows it in a browse grid, whose key and
 * record handlers share oBrowse and CustomCheckBox.CurrentValue.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using CustomTextBox = TT200gltctm01.CustomTextBox;

namespace Gldmkc
{
    /// <summary>
    /// Interaction logic for GldmkcF3.xaml
    /// </summary>
    public partial class GldmkcF3 : JalroTra.Form
    {        
        /// <summary>
        /// Project rows with a bit tag column, cached by Dsvv on the first successful query. It
        /// stays null until the browse is opened, and in that case SaveDsvv leaves the existing
        /// links untouched.
        /// </summary>
        DataTable dtDsvv = null;
        /// <summary>
        /// The ten filter checkboxes, in one array so that LoadForm and chk_CheckChanged can treat
        /// them together.
        /// </summary>
        CheckBox[] checklist = null;

        /// <summary>
        /// Becomes true only after OK passes every check and SaveDsvv has run; ShowDialog returns
        /// it.
        /// </summary>
        bool bIsOK = false;

        public GldmkcF3()
        {

            InitializeComponent();

            // This is queued at Background priority, so it runs after the window's higher-priority
            // dispatcher work. The LostFocus handlers read txtTk_no and txtTk_co directly and
            // ignore their arguments, which is why null is passed.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                txtTk_no.SearchInit();
                txtTk_no_LostFocus(null, null);
                txtTk_co.SearchInit();
                txtTk_co_LostFocus(null, null);
            }), System.Windows.Threading.DispatcherPriority.Background, null);

            // Built after InitializeComponent, because the checkbox fields are assigned there.
            checklist = new CheckBox[] { chkMa_vv, chkMa_Bpht, chkMa_phi, chkMa_hd, chkMa_hdm, chkMa_sp, chkSo_lsx, chkMa_td, chkMa_td2, chkMa_td3 };

        }

        #region -======= biến =========/

        /// <summary>
        /// When dz is 1, LoadForm forces txtstatus to "1" whatever it held before.
        /// </summary>
        int nDz;
        public int dz
        {
            get { return nDz; } 
            set { nDz = value; } 
        }
        int nYear;
        public int Year
        {
            get { return nYear; }
            set { nYear = value; }
        }

        /// <summary>
        /// Reads stt_kc from row 0 of the DataContext table. This fails if DataContext is not a
        /// DataTable or has no rows.
        /// </summary>
        private string Stt_kc
        {
            get { return (DataContext as DataTable).Rows[0]["stt_kc"].ToString(); }
        }

        /// <summary>
        /// When this is false, LoadForm makes txtTh_kc read-only and the checkboxes ignore clicks.
        /// When it is true, the read-only state of txtTh_kc follows the checkboxes.
        /// </summary>
        public static readonly DependencyProperty IsEditModeProperty =
          DependencyProperty.Register(
            "IsEditMode",
            typeof(bool),
            typeof(GldmkcF3),
            new UIPropertyMetadata(false));

        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }
        #endregion

        internal delegate bool ValidateNo(decimal No);
        internal delegate bool ValidateButtoan(string Tk_no, string Tk_co, decimal Loai_kc);

        /// <summary>
        /// Hides the base ShowDialog so the caller gets bIsOK. Closing by Cancel, by btnClose or
        /// any other way leaves it false.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        #region ------ Hàm sự kiện -------/

        /// <summary>
        /// The checks run in a fixed order: name, debit account, credit account, stt, then the
        /// account pair with its type. The first one that fails stops the save and leaves the
        /// dialog open.
        /// </summary>
        private void OkCancelButton_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = DataContext as DataTable;

            if (txtTen_bt.Text.Trim().Length == 0)
            {
                ExMessageBox.Show(705, StartupBase.SysObj, "Chưa nhập tên bút toán!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTen_bt.Focus();
                return;
            }
            if (!txtTk_no.CheckLostFocus())
            {
                ExMessageBox.Show(710, StartupBase.SysObj, "Tài khoản nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_no.IsFocus = true;
                return;
            }
            if (!txtTk_co.CheckLostFocus())
            {
                ExMessageBox.Show(715, StartupBase.SysObj, "Tài khoản có không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk_co.IsFocus = true;
                return;
            }

            // The direct cast needs stt to hold a non-null decimal; a DBNull value would throw
            // here.
            decimal stt = (decimal)dt.Rows[0]["stt"];
            // Either delegate may be left null, which skips its check. A false result from this
            // one moves focus to txtStt.
            if (NoIsExisted != null && !NoIsExisted(stt))
            {
                txtStt.Focus();
                return;
            }

            string Tk_no = dt.Rows[0]["tk_no"].ToString();
            string Tk_co = dt.Rows[0]["tk_co"].ToString();
            // Same cast rule as stt: loai_kc must be a non-null decimal.
            decimal Loai_kc = (decimal)dt.Rows[0]["loai_kc"];
            if (ButtoanIsExisted != null && !ButtoanIsExisted(Tk_no, Tk_co, Loai_kc))
            {
                return;
            }
            // Invoke runs SaveDsvv synchronously, so the link rows are written before bIsOK is set
            // and the form closes.
            this.Dispatcher.Invoke(new Action(() => SaveDsvv()), null);

            bIsOK = true;
            Close();
        }
        private void OkCancelButton_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Set by the code that creates the dialog; they are read only in OkCancelButton_OnOk.
        /// </summary>
        internal ValidateNo NoIsExisted;
        internal ValidateButtoan ButtoanIsExisted;

        /// <summary>
        /// The current project browse. The grid and key handlers below read it and rely on Chonvv
        /// having set it.
        /// </summary>
        FormBrowse oBrowse;


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
        #region ------ Hàm và sự kiện hàm cục bộ  -------------/
        /// <summary>
        /// The name box gets the column length of ten_bt, taken from the schema of
        /// StartUp.sTableName.
        /// </summary>
        private void LoadForm()
        {
            DataTable dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sTableName);

            txtTen_bt.MaxLength = ListFunc.GetLengthColumn(dt, "ten_bt");

            // An empty status defaults to "0", but dz == 1 overrides this with "1".
            if (txtstatus.Text.Trim() == "") txtstatus.Text = "0";
            if (dz == 1)
            {
                txtstatus.Text = "1";
            }
            foreach (CheckBox chk in checklist)
            {
                // A null (third) state becomes false, so that every box holds a definite value
                // before the read-only state is computed.
                if (!chk.IsChecked.HasValue) chk.IsChecked = false;
            }
            if (IsEditMode) chk_CheckChanged(null, null);

            // IsHitTestVisible = false blocks mouse clicks while the boxes still show their values
            // with the normal enabled look.
            if (!IsEditMode)
            {
                txtTh_kc.IsReadOnly = true;
                this.chkMa_vv.IsHitTestVisible = false;
                this.chkMa_Bpht.IsHitTestVisible = false;
                this.chkMa_phi.IsHitTestVisible = false;
                this.chkMa_hd.IsHitTestVisible = false;
                this.chkMa_hdm.IsHitTestVisible = false;
                this.chkMa_sp.IsHitTestVisible = false;
                this.chkSo_lsx.IsHitTestVisible = false;
                this.chkMa_td.IsHitTestVisible = false;
                this.chkMa_td2.IsHitTestVisible = false;
                this.chkMa_td3.IsHitTestVisible = false;
            }
            // Sets the labels and checkbox enabling for the loaded type. Type "4" also clears
            // every checkbox through ChangeEnable(false).
            txtLoai_kc_TextChanged(this.txtLoai_kc, null);

        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // Edit mode starts on the stt box; view mode starts on the close button.
            if (IsEditMode) txtStt.Focus(); else btnClose.Focus();
        }

        #endregion

        #region  -------  Dmvv  --------/
        /// <summary>
        /// The query returns every dmvv project once. It is tagged 0 when it has no dmkcvv link for
        /// this stt_kc and 1 when it has one. For example, projects A, B and C with one link
        /// (stt_kc, B) give A=0, B=1, C=0. Because the result is cached, tag changes survive when
        /// the browse is closed and reopened, until SaveDsvv writes them.
        /// </summary>
        DataTable Dsvv
        {
            get
            {
                if (dtDsvv == null)
                {
                    // dùng subtable để tránh insert duplicate
                    string strSQLQuery = @"SELECT * FROM (SELECT CAST(0 AS bit) as tag, a.ma_vv, a.ten_vv, a.ten_vv2 FROM dmvv a LEFT JOIN dmkcvv b ON a.ma_vv = b.ma_vv AND b.stt_kc = @stt_kc WHERE b.ma_vv IS NULL 
 UNION ALL 
 SELECT CAST(1 AS bit) as tag, a.ma_vv, a.ten_vv, a.ten_vv2 FROM dmvv a INNER JOIN dmkcvv b ON a.ma_vv = b.ma_vv AND b.stt_kc = @stt_kc) v ORDER BY ma_vv";
                    Debug.WriteLine(strSQLQuery);
                    SqlCommand cmd = new SqlCommand(strSQLQuery);
                    cmd.Parameters.AddWithValue("@stt_kc", Stt_kc);
                    DataSet DScache = StartupBase.SysObj.ExcuteReader(cmd);
                    // A failed or empty result is not cached, so the query runs again on the next
                    // access.
                    if (DScache == null || DScache.Tables.Count == 0) return null;
                    dtDsvv = DScache.Tables[0];
                }
                return dtDsvv;
            }
        }

        /// <summary>
        /// Opens the cached project list in a modal browse where the user toggles the tag column.
        /// Edits go straight into dtDsvv rows.
        /// </summary>
        void Chonvv()
        {
            if (Dsvv == null) return;

            string strCot;
            // Each column spec is field:H=header with an optional width after a colon. The English
            // list shows ten_vv2 instead of ten_vv.
            if (StartupBase.M_LAN == "V")
            {
                strCot = "tag:H=Chọn:60;ma_vv:H=Mã dự án;ten_vv:H=Tên dự án:270";
            }
            else
            {
                strCot = "tag:H=Select:60;ma_vv:H=Project id;ten_vv2:H=Project name:270";
            }
            // Sorting the view by ma_vv keeps the grid order stable across reopenings.
            Dsvv.DefaultView.Sort = "ma_vv";

            oBrowse = new FormBrowse(StartupBase.SysObj, Dsvv.DefaultView, strCot);

            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);

            SysFunc.LoadIcon(oBrowse.frmBrw);

            ToolBarButton btnOption = oBrowse.frmBrw.ToolBar.FindName("btnOption") as ToolBarButton;
            btnOption.Visibility = Visibility.Hidden;


            // EscToClose is turned off on this form and on the browse, so Escape goes to
            // frmBrw_PreviewKeyDown, which restores the tag first. On this form it stays off after
            // the browse closes.
            EscToClose = false;

            // OnRecordChange commits a cell edit when the active record changes, which pushes tag
            // toggles into the DataRow.
            oBrowse.DataGrid.UpdateMode = UpdateMode.OnRecordChange;
            oBrowse.frmBrw.ShowInTaskbar = true;
            oBrowse.frmBrw.EscToClose = false;

            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Danh sách dự án"); if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = "Project list";
            oBrowse.frmBrw.LanguageID = "Gldmkc_2";

            oBrowse.ShowDialog();


        }

        /// <summary>
        /// Keeps the tag of each newly activated record in CustomCheckBox.CurrentValue. This is the
        /// value that Escape writes back.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                DataRecord aRec = oBrowse.DataGrid.ActiveRecord as DataRecord;
                CustomCheckBox.CurrentValue = aRec.Cells["tag"].Value;
            }
        }
        /// <summary>
        /// Makes the tag column an editable boolean field shown with CustomCheckBox.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.Field f = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            f.Settings.EditAsType = typeof(Boolean);
            f.Settings.EditorType = typeof(CustomCheckBox);
            f.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Escape restores and closes, Space toggles the active row, Ctrl+A ticks all rows and
        /// Ctrl+U clears all rows.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        // fix tra ve value cũ cho checkbox
                        if (oBrowse.DataGrid.ActiveRecord != null && (CustomCheckBox.CurrentValue != null || CustomCheckBox.CurrentValue is DBNull))
                        {
                            DataRecord aRec = oBrowse.DataGrid.ActiveRecord as DataRecord;
                            (aRec.DataItem as DataRowView).Row["tag"] = CustomCheckBox.CurrentValue;
                            (aRec.DataItem as DataRowView).Row.Table.AcceptChanges();
                        }
                        oBrowse.frmBrw.Close();
                        // Marking the key handled stops Escape from being processed any further.
                        e.Handled = true;
                        break;
                    case Key.Space:
                        SelectEntry();
                        break;
                }
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
        }
        /// <summary>
        /// Toggles the tag of the active data record. A null or DBNull tag becomes false; otherwise
        /// it is inverted, so true becomes false and false becomes true. AllowValueChange is raised
        /// before the cell is assigned, as SelectAll also does for each record.
        /// </summary>
        void SelectEntry()
        {
            DataRecord aRec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (aRec == null || aRec.RecordType != RecordType.DataRecord) return;
            CustomCheckBox.AllowValueChange = true;
            Cell aCell = aRec.Cells["tag"];
            if (aCell.Value == null || aCell.Value is DBNull)
                aCell.Value = false;
            else
                aCell.Value = !(bool)aCell.Value;
        }
        /// <summary>
        /// For each top-level record, this sets the tag, ends editing and calls Update, so the
        /// value reaches the DataRow without waiting for a record change.
        /// </summary>
        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                CustomCheckBox.AllowValueChange = true;
                DataRecord aRec = oBrowse.DataGrid.Records[i] as DataRecord;
                aRec.Cells["tag"].Value = tag;
                aRec.Cells["tag"].EndEditMode();
                aRec.Update();
            }
        }
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox item = sender as TextBox;
            item.SelectAll();
        }

        void SaveDsvv()
        {
            Debug.WriteLineIf(dtDsvv == null, "dtDsvv is null");
            if (dtDsvv == null) return;

            string idKC = Stt_kc;
            SqlCommand cmd = new SqlCommand("DELETE dmkcvv WHERE stt_kc = @stt_kc");
            cmd.Parameters.AddWithValue("@stt_kc", idKC);
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            Debug.WriteLine(cmd.CommandText);
            foreach (DataRow row in dtDsvv.Rows)
            {
                object tag = row["tag"];
                // The tag is never null here, because the query returns a bit for each row and
                // SelectEntry replaces DBNull with false.
                if ((bool)tag)
                {
                    object ma_vv = row["ma_vv"];
                    if(ma_vv is DBNull) continue;
                    cmd.CommandText = "INSERT INTO dmkcvv (stt_kc, ma_vv) VALUES(@stt_kc, @ma_vv)";
                    if (cmd.Parameters.Contains("@ma_vv"))
                        cmd.Parameters["@ma_vv"].Value = ma_vv;
                    else
                        cmd.Parameters.AddWithValue("@ma_vv", ma_vv);
                    Debug.WriteLine(cmd.CommandText);
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                }
            }
        }
        #endregion
        #region
        /// <summary>
        /// Builds a synthetic KeyDown for the given key on the active input source and runs it
        /// through the input manager, as if the key had been pressed.
        /// </summary>
        void PressKey(Key key)
        {
            KeyEventArgs arg = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key);
            arg.RoutedEvent = Keyboard.KeyDownEvent;
            InputManager.Current.ProcessInput(arg);
        }

        /// <summary>
        /// Empty text becomes the first character of the InputMask. Text "1" opens the project
        /// browse, and it does so again every time focus leaves while the text is still "1".
        /// </summary>
        private void txtChon_vv_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            CustomTextBox txt = sender as CustomTextBox;
            if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
            if (txt.Text == "1")
            {
                Debug.WriteLine("Chon vv");
                Chonvv();
            }
        }


        /// <summary>
        /// Shows the debit account name from RowResult: ten_tk, or ten_tk2 when the language is not
        /// "V". A missing match clears the label, and errors are only written to debug output.
        /// </summary>
        private void txtTk_no_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = txtTk_no;
            if (txt.RowResult == null) { lblTen_tk_no.Text = ""; return; }
            try
            {
                lblTen_tk_no.Text = txt.RowResult["ten_tk"].ToString();
                if (StartupBase.M_LAN != "V") lblTen_tk_no.Text = txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception exp)
            {
                Debug.WriteLine(exp.Message);
            }
        }

        /// <summary>
        /// Same as the debit handler, for the credit account and its label.
        /// </summary>
        private void txtTk_co_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = txtTk_co;
            if (txt.RowResult == null) { lblTen_tk_co.Text = ""; return; }
            try
            {
                lblTen_tk_co.Text = txt.RowResult["ten_tk"].ToString();
                if (StartupBase.M_LAN != "V") lblTen_tk_co.Text = txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception exp)
            {
                Debug.WriteLine(exp.Message);
            }
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        /// <summary>
        /// Empty text defaults to the first character of the InputMask.
        /// </summary>
        private void txtLoai_kc_LostFocus(object sender, RoutedEventArgs e)
        {
            CustomTextBox txt = sender as CustomTextBox;
            if (txt.Text.Trim() == "") txt.Text = txt.InputMask.Substring(0, 1);
        }
        #endregion

        /// <summary>
        /// Enter moves on to the next control from any CustomTextBox; other senders follow the base
        /// rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is CustomTextBox) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// With no box ticked, txtTh_kc becomes read-only, leaves the tab order and is set to "2".
        /// With any box ticked, it becomes editable and keeps its current text.
        /// </summary>
        private void chk_CheckChanged(object sender, RoutedEventArgs e)
        {
            txtTh_kc.IsReadOnly = !checklist.Any(x => x.IsChecked == true);
            txtTh_kc.IsTabStop = !txtTh_kc.IsReadOnly;
            if (txtTh_kc.IsReadOnly) txtTh_kc.Text = "2";
        }

        #region -----  Chỉnh lọc loại kết chuyển --------/

        /// <summary>
        /// Passing false also clears every checkbox. Passing true only enables them and leaves
        /// their checked states as they were.
        /// </summary>
        public void ChangeEnable(bool s)
        {
            if (s)
            {
                this.chkMa_vv.IsEnabled = true;
                this.chkMa_sp.IsEnabled = true;
                this.chkMa_Bpht.IsEnabled = true;
                this.chkSo_lsx.IsEnabled = true;
                this.chkMa_phi.IsEnabled = true;
                this.chkMa_hd.IsEnabled = true;
                this.chkMa_hdm.IsEnabled = true;
                this.chkMa_td.IsEnabled = true;
                this.chkMa_td2.IsEnabled = true;
                this.chkMa_td3.IsEnabled = true;
            }
            else
            {
                this.chkMa_vv.IsEnabled = false;
                this.chkMa_vv.IsChecked = false;
                this.chkMa_sp.IsEnabled = false;
                this.chkMa_sp.IsChecked = false;
                this.chkMa_Bpht.IsEnabled = false;
                this.chkMa_Bpht.IsChecked = false;
                this.chkSo_lsx.IsEnabled = false;
                this.chkSo_lsx.IsChecked = false;
                this.chkMa_phi.IsEnabled = false;
                this.chkMa_phi.IsChecked = false;
                this.chkMa_hd.IsEnabled = false;
                this.chkMa_hd.IsChecked = false;
                this.chkMa_hdm.IsEnabled = false;
                this.chkMa_hdm.IsChecked = false;
                this.chkMa_td.IsEnabled = false;
                this.chkMa_td.IsChecked = false;
                this.chkMa_td2.IsEnabled = false;
                this.chkMa_td2.IsChecked = false;
                this.chkMa_td3.IsEnabled = false;
                this.chkMa_td3.IsChecked = false;
            }
        }

        

        /// <summary>
        /// Types "1" and "4" label the outgoing account as the credit side, and type "2" labels it
        /// as the debit side. Type "4" also disables and clears the checkboxes, and any other value
        /// gets generic labels with the checkboxes enabled.
        /// </summary>
        private void txtLoai_kc_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomTextBox txt = sender as CustomTextBox;


            if (StartupBase.M_LAN == "V")
            {
                switch (txt.Text.Trim())
                {
                    case "1":
                        lblTk_no.Text = "Tk k/c đi (tk có)";
                        lblTk_co.Text = "Tk nhận k/c (tk nợ)";
                        ChangeEnable(true);
                        break;

                    case "2":
                        lblTk_no.Text = "Tk k/c đi (tk nợ)";
                        lblTk_co.Text = "Tk nhận k/c (tk có)";
                        ChangeEnable(true);
                        break;
                    case "4":
                        lblTk_no.Text = "Tk k/c đi (tk có)";
                        lblTk_co.Text = "Tk nhận k/c (tk nợ)";
                        ChangeEnable(false);
                        break;
                    default:
                        lblTk_no.Text = "Tk k/c đi";
                        lblTk_co.Text = "Tk nhận k/c";
                        ChangeEnable(true);
                        break;
                        
                }
            }
            else{
                switch(txt.Text.Trim())
                {
                    case "1":
                        lblTk_no.Text = "Account transferred (Cr. acct)";
                        lblTk_co.Text = "Account received transfer (Dr. acct)";
                        ChangeEnable(true);
                        break;

                    case "2":
                        lblTk_no.Text = "Account transferred (Dr. acct)";
                        lblTk_co.Text = "Account received transfer (Cr. acct)";
                        ChangeEnable(true);
                        break;
                    case "4":
                        lblTk_no.Text = "Account transferred (Cr. acct)";
                        lblTk_co.Text = "Account received transfer (Dr. acct)";
                        ChangeEnable(false);
                        break;
                    default:
                        lblTk_no.Text = "Account transferred";
                        lblTk_co.Text = "Account received transfer";
                        ChangeEnable(true);
                        break;
                    
                }
            }
        }

        

        

        #endregion
    }
}
