/*
 * Edits one grid row keyed by StartUp.m_nam, StartUp.m_thang and the codes ma_px, ma_sp and
 * ma_ytcp, carrying the amounts tien_dd and tien_dd_nt. The constructor picks the record from the
 * browse grid. Form_Loaded copies that record's codes and amounts into the editors and keeps the
 * loaded key in sttOld. The OK handler validates through KiemTraRangBuoc, checks for a duplicate
 * key, saves through StartUp.Them_SuaSoDuYTCP, then writes the saved values into the grid record
 * or a new row of StartUp.dt. StartUp.currActionTask chooses which path runs, and M_LAN chooses
 * which name columns are read and written.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SmErrorLib;
using SmReport;
using SmDefine;
using Infragistics.Windows.Editors;
using System.Windows.Input;

namespace COSXLT.COYTCPSD0
{
	public partial class NewFrm : Form
	{
		#region Attribute
		/// <summary>
		/// Looked up from the window resources under the key IsInEditMode; EnableEditMode only sets
		/// its IsEditMode flag.
		/// </summary>
		private EditModeBindingObject FormInEditMode;

		/// <summary>
		/// Backing store for currRecord, with a default of null, so it can take part in WPF
		/// binding.
		/// </summary>
		public static readonly DependencyProperty currRecordProperty =
			DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm), new UIPropertyMetadata(null));

		/// <summary>
		/// The grid record this form shows; it stays null only when the browse grid has no usable
		/// active record and no records at all.
		/// </summary>
		public DataRecord currRecord
		{
			get { return (DataRecord)base.GetValue(currRecordProperty); }
			set { base.SetValue(currRecordProperty, value); }
		}

        /// <summary>
        /// Key of the record as loaded: the year, month and three codes joined with no separator,
        /// so m_thang 5 with codes PX1, SP2 and C3 ends in 5PX1SP2C3. It is passed to the save call
        /// on Edit and stays empty when no record was loaded.
        /// </summary>
        string sttOld = "";

        #region MULTILANGUAGES
        /// <summary>
        /// Language option read in Form_Loaded; the value "V" selects the ten_* name columns and
        /// any other value selects the ten_*2 columns.
        /// </summary>
        string M_LAN = string.Empty;
        #endregion
		#endregion

		#region Constructor
		/// <summary>
		/// Prefers the browse grid's active record when its index is valid. Otherwise it falls back
		/// to the first record of the inner grid and makes that record active.
		/// </summary>
		public NewFrm()
		{
			InitializeComponent();
			// FindResource throws when the key is absent, so the XAML must declare IsInEditMode.
			FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
			this.BindingSysObj = StartupBase.SysObj;
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    // Activating the first row keeps the grid selection on the same record this
                    // form shows.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
		}
		#endregion

		#region Form_Loaded
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
            #region 14/07/09 MULTILANGUAGES
            // Read before the record is copied in below, because the PreviewLostFocus handlers
            // called there choose their name column by M_LAN.
            M_LAN = this.BindingSysObj.GetOption("M_LAN").ToString();
            #endregion

            SysFunc.LoadIcon(this);
			txtMaPX.IsFocus = true;

            ((ValueEditor)this.txtTien).Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            ((ValueEditor)this.txtTienNT).Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
			
			// Only a real data row with a bound item is copied in; otherwise the codes stay blank
			// and sttOld stays empty.
			if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
            {
                txtMaPX.Text = currRecord.Cells["ma_px"].Value.ToString().Trim();
                // Each code is set, SearchInit runs on it, and the lost-focus handler is called
                // directly with nulls, which it never reads, so the name label is refreshed from
                // RowResult.
                txtMaPX.SearchInit();
                txtMaPX_PreviewLostFocus(null, null);

                txtMaSP.Text = currRecord.Cells["ma_sp"].Value.ToString().Trim();
                txtMaSP.SearchInit();
                txtMaSP_PreviewLostFocus(null, null);

                txtMaYTCP.Text = currRecord.Cells["ma_ytcp"].Value.ToString().Trim();
                txtMaYTCP.SearchInit();
                txtMaYTCP_PreviewLostFocus(null, null);

                // Captured after the codes are filled, so it holds the key the record had before
                // any change in this form.
                sttOld = StartUp.m_nam.ToString() + StartUp.m_thang.ToString() + txtMaPX.Text + txtMaSP.Text + txtMaYTCP.Text;
            }

            // Add leaves both amounts at the editor defaults. Edit and View show the stored
            // amounts.
            try
            {
                // Edit and View read currRecord's cells without a null check; any exception there
                // is caught below and shown as a message.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        break;
                    case ActionTask.Edit:
                        ((ValueEditor)this.txtTien).Text = currRecord.Cells["tien_dd"].Value.ToString();
                        ((ValueEditor)this.txtTienNT).Text = currRecord.Cells["tien_dd_nt"].Value.ToString();
                        break;
                    case ActionTask.View:
                        ((ValueEditor)this.txtTien).Text = currRecord.Cells["tien_dd"].Value.ToString();
                        ((ValueEditor)this.txtTienNT).Text = currRecord.Cells["tien_dd_nt"].Value.ToString();
                        // Queued at background priority, so the button change runs after the
                        // pending load and layout work.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            _confirmGridview.ButtonType = 1; // was ButtonTypeOption.Ok: one button
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}
		#endregion

        #region GotFocus
        /// <summary>
        /// Selecting the whole text on focus lets the first keystroke replace the amount.
        /// </summary>
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox ntxt = sender as NumericTextBox;
            ntxt.SelectAll();
        }
        #endregion

		#region EnableEditMode
		/// <summary>
		/// Lets callers switch the edit-mode flag that the form's resources expose.
		/// </summary>
		public void EnableEditMode(bool isEditMode)
		{
			FormInEditMode.IsEditMode = isEditMode;
		}
		#endregion

        #region ConfirmGridView_OnOk
        /// <summary>
        /// On Edit, or on Add, a successful save updates the grid; a failing check returns with the
        /// form still open; the other outcomes close the form.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // View only closes here. No save call is made and the grid is not changed.
                if (StartUp.currActionTask == ActionTask.View)
                {
                    this.Close();
                    return;
                }

                // KiemTraRangBuoc shows its own message and sets focus, so on failure this handler
                // simply returns.
                if (!KiemTraRangBuoc())
                    return;

                bool trung;
                // The duplicate check runs for every task, including Delete, which then does
                // nothing and falls through to Close.
                trung = StartUp.CheckDuplicateRows(StartUp.m_nam.ToString(), StartUp.m_thang.ToString(), this.txtMaPX.Text, this.txtMaSP.Text, this.txtMaYTCP.Text);
                int returnInt;
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Delete:
                        break;
                    case ActionTask.Edit:
                        if (trung)
                        {
                            // On Edit a duplicate is an error only when the entered key differs
                            // from the record's nam, thang or codes; an unchanged key matches its
                            // own row.
                            if (currRecord.Cells["nam"].Value.ToString().Trim() != StartUp.m_nam.ToString() || currRecord.Cells["thang"].Value.ToString().Trim() != StartUp.m_thang.ToString()
                                || currRecord.Cells["ma_px"].Value.ToString().Trim() != this.txtMaPX.Text || currRecord.Cells["ma_sp"].Value.ToString().Trim() != this.txtMaSP.Text
                                || currRecord.Cells["ma_ytcp"].Value.ToString().Trim() != this.txtMaYTCP.Text)
                            {
                                ExMessageBox.Show(3290, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                this.txtMaSP.IsFocus = true;
                                return;
                            }
                        }
                        // "S" marks an update, and sttOld identifies the row as it was loaded.
                        // Amounts are parsed from the editor text here, whereas Add casts the
                        // editor Value.
                        returnInt = StartUp.Them_SuaSoDuYTCP(txtMaPX.Text, txtMaSP.Text, txtMaYTCP.Text, decimal.Parse(((ValueEditor)this.txtTien).Text), decimal.Parse(((ValueEditor)this.txtTienNT).Text), "S", sttOld);
                        // Only a positive result updates the grid record; whatever the result, the
                        // form closes after the switch.
                        if (returnInt > 0)
                        {
                            // Writes the saved values back so the grid shows them without a
                            // reload; M_LAN decides whether ten_sp and ten_ytcp or ten_sp2 and
                            // ten_ytcp2 receive the label text.
                            currRecord.Cells["ma_px"].Value = txtMaPX.Text;
                            currRecord.Cells["ma_sp"].Value = txtMaSP.Text;
                            if (M_LAN == "V")
                            {
                                currRecord.Cells["ten_sp"].Value = lblTenSP.Text;
                                currRecord.Cells["ten_ytcp"].Value = lblTenYTCP.Text;
                            }
                            else
                            {
                                currRecord.Cells["ten_sp2"].Value = lblTenSP.Text;
                                currRecord.Cells["ten_ytcp2"].Value = lblTenYTCP.Text;
                            }
                            currRecord.Cells["ma_ytcp"].Value = txtMaYTCP.Text;
                            currRecord.Cells["tien_dd"].Value = ((ValueEditor)this.txtTien).Value;
                            currRecord.Cells["tien_dd_nt"].Value = ((ValueEditor)this.txtTienNT).Value;
                        }
                        break;
                    case ActionTask.Add:
                        if (trung)
                        {
                            // On Add, any existing row with this key blocks the insert.
                            ExMessageBox.Show(3295, StartupBase.SysObj, "Số dư đã có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            this.txtMaSP.IsFocus = true;
                            return;
                        }
                        // "M" marks an insert, and no old key is sent.
                        returnInt = StartUp.Them_SuaSoDuYTCP(txtMaPX.Text, txtMaSP.Text, txtMaYTCP.Text, (decimal)((ValueEditor)this.txtTien).Value, (decimal)((ValueEditor)this.txtTienNT).Value, "M", "");
                        if (returnInt > 0)
                        {
                            //Them moi
                            DataRow dr = StartUp.dt.NewRow();
                            // The new row gets nam and thang from StartUp, so it carries the same
                            // key that the duplicate check used.
                            dr["ma_px"] = txtMaPX.Text;
                            dr["ma_sp"] = txtMaSP.Text;
                            if (M_LAN == "V")
                            {
                                dr["ten_sp"] = lblTenSP.Text;
                                dr["ten_ytcp"] = lblTenYTCP.Text;
                            }
                            else
                            {
                                dr["ten_sp2"] = lblTenSP.Text;
                                dr["ten_ytcp2"] = lblTenYTCP.Text;
                            }
                            dr["ma_ytcp"] = txtMaYTCP.Text;
                            dr["tien_dd"] = ((ValueEditor)this.txtTien).Value;
                            dr["tien_dd_nt"] = ((ValueEditor)this.txtTienNT).Value;
                            dr["nam"] = StartUp.m_nam;
                            dr["thang"] = StartUp.m_thang;
                            StartUp.dt.Rows.Add(dr);
                            // Queued at background priority, so the grid selects dr only after it
                            // has handled the added row.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dr;
                            }));
                            this.Close();
                        }
                        break;
                }
                // Reached after Delete, after an Edit save of any result, and after an Add whose
                // save returned zero or less.
                this.Close();
            }
            catch (Exception ex)
            {
                // Failures such as unparsable amount text on Edit are shown, and the form stays
                // open.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region ButtonCancel
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion


        #region Ktra
        /// <summary>
        /// Checks, in this order, that ma_px, ma_sp and ma_ytcp are not empty, then that
        /// StartUp.KiemTraMaYTCP accepts the code. The first failure shows a message, focuses that
        /// field and returns false.
        /// </summary>
        public bool KiemTraRangBuoc()
        {
            if (string.IsNullOrEmpty(this.txtMaPX.Text))
            {
                ExMessageBox.Show(3300, StartupBase.SysObj, "Chưa nhập mã phân xưởng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaPX.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(this.txtMaSP.Text))
            {
                ExMessageBox.Show(3305, StartupBase.SysObj, "Chưa nhập mã sản phẩm!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaSP.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(this.txtMaYTCP.Text))
            {
                ExMessageBox.Show(3310, StartupBase.SysObj, "Chưa nhập mã yếu tố chi phí!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaYTCP.IsFocus = true;
                return false;
            }
            else if (!StartUp.KiemTraMaYTCP(this.txtMaYTCP.Text))
            {
                ExMessageBox.Show(3315, StartupBase.SysObj, "Yếu tố chi phí này không phải khai báo dở dang cuối kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Unlike the earlier checks, focus is set through a background-priority dispatch
                // rather than at once.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            this.txtMaYTCP.IsFocus = true;
                        }));
                return false;
            }
            
            return true;
        }
        #endregion

        #region PreviewLostFocus
        /// <summary>
        /// Each of these handlers fills its label from the lookup row: blank when RowResult is
        /// null, otherwise the ten_* column, or the ten_*2 column when M_LAN is not "V".
        /// </summary>
        private void txtMaPX_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMaPX.RowResult == null)
                this.lblTenPX.Text = "";
            else
            {
                #region 14/07/09 MULTILANGUAGES
                if (M_LAN == "V")
                    this.lblTenPX.Text = this.txtMaPX.RowResult["ten_px"].ToString();
                else
                    this.lblTenPX.Text = this.txtMaPX.RowResult["ten_px2"].ToString();
                #endregion
            }
        }
        private void txtMaSP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMaSP.RowResult == null)
                this.lblTenSP.Text = "";
            else
            {
                #region 14/07/09 MULTILANGUAGES
                if (M_LAN == "V")
                    this.lblTenSP.Text = this.txtMaSP.RowResult["ten_vt"].ToString();
                else
                    this.lblTenSP.Text = this.txtMaSP.RowResult["ten_vt2"].ToString();
                #endregion
            }
        }
        private void txtMaYTCP_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.txtMaYTCP.RowResult == null)
                this.lblTenYTCP.Text = "";
            else
            {
                #region 14/07/09 MULTILANGUAGES
                if (M_LAN == "V")
                    this.lblTenYTCP.Text = this.txtMaYTCP.RowResult["ten_ytcp"].ToString();
                else
                    this.lblTenYTCP.Text = this.txtMaYTCP.RowResult["ten_ytcp2"].ToString();
                #endregion
            }
        }
        #endregion
    }
}

namespace COSXLT.COYTCPSD0.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Created on the first read of ResourceManager and reused afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Holds whatever Culture was set to; it stays null until then.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // Resources are found under this base name in the assembly that contains this
                    // class.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("COSXLT.COYTCPSD0.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
