/*
 * A dialog for editing one voucher row, held in a DataView used as the DataContext. The
 * constructor picks the browse grid's current record, and Form_Loaded fills the lookup name
 * labels, sets focus, copies the starting row into OldTable and applies currency-dependent
 * formats. The OK handler checks the lookups, works out the amount and rate fields, then writes
 * the header and detail tables by the key stt_rec, refreshes StartUp data and reselects the saved
 * row. Closing the dialog without OK in Add mode deletes the voucher, and the lost-focus handlers
 * keep the name labels in step with the language setting M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using Infragistics.Windows;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LordeVik;

namespace Ardc
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport.FormFilter
    {
        /// <summary>
        /// Fetched from the window resources under the key "IsInEditMode" in the constructor and
        /// exposed publicly.
        /// </summary>
        public EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Copy of the DataContext table taken at the end of Form_Loaded, before any user edits.
        /// Because it is a copy, later changes to the DataView leave it unchanged, so its first row
        /// can be passed as the old row next to the edited one in both updateRowInDatabaseByKey
        /// calls.
        /// </summary>
        System.Data.DataTable OldTable;

        /// <summary>
        /// Flag resource that is true when the selected currency equals the option M_MA_NT0.
        /// Form_Loaded and cbMa_nt_PreviewLostFocus set it together with the amount formats.
        /// </summary>
        CodeValueBindingObject IsMaNT0;

        public NewFrm()
        {
            // InitializeComponent loads the XAML resources, so it must run before the FindResource
            // calls below, which throw if a key is missing.
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            IsMaNT0 = (CodeValueBindingObject)this.FindResource("IsMaNT0");

            // The else pairs with the inner if. If the browse has an active record with an index
            // other than -1, that record is used. Otherwise the inner grid's first record is used
            // and also made active. With no browse or no records, currRecord stays null.
            if (StartUp.oBrowse != null)
                if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
                    currRecord = StartUp.oBrowse.ActiveRecord;
                else
                    if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                    {
                        currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                        StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                    }
        }

        /// <summary>
        /// DataRecord currRecord -  this is the property that stores the data that currently in bound para
        /// DataRecord Data Type
        /// </summary>
        public DataRecord currRecord
        {
            // Backed by currRecordProperty so XAML bindings see each change of the current record.
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// DependencyProperty - Registering a Custom DependencyProperty
        /// You need to register your custom dependency properties in the Windows Presentation Foundation (WPF) property system as part of your dependency property implementation. 
        /// The principal way to register a dependency property is to call the Register method, which returns a DependencyProperty identifier. 
        /// This identifier should be stored as a public static read-only field in your class. WPF property system keys are based on the identifying token.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(Ardc.NewFrm),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The order matters: the lookups are initialised before their RowResult is read, and
        /// OldTable is copied only after the unit code may have been prefilled for Add.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Only runs when a debit account is typed. A non-VND currency code on the account
            // gives the USD label; Vietnamese text is chosen when M_LAN is "V".
            if (txtTkNo.Text.Trim() != "")
            {
                SqlCommand sql = new SqlCommand();
                sql.CommandText = "select ma_nt from dmtk where tk = @tk";
                sql.Parameters.Add("@tk", SqlDbType.NVarChar).Value = txtTkNo.Text.Trim();
                DataSet ds = new System.Data.DataSet();
                ds = StartupBase.SysObj.ExcuteReader(sql);
                String ma_nt = ds.Tables[0].Rows[0][0].ToString().Trim();
                if (StartupBase.M_LAN == "V")
                {
                    lbTien_nt.Text = ma_nt.Equals("VND") ? "Tiền VND" : "Tiền USD";
                }
                else
                {
                    lbTien_nt.Text = ma_nt.Equals("VND") ? "Amount VND" : "Amount USD";
                }
            }
            SysFunc.LoadIcon(this);
            ChangeLanguage();

            // In Add mode the unit code is prefilled from StartUp.Ma_dvcs before SearchInit, so
            // the name lookup below works on that code.
            if (StartUp.currActionTask == SmDefine.ActionTask.Add) txtMa_dvcs.Text = StartUp.Ma_dvcs;
            txtMa_dvcs.SearchInit();
            // This line reads the language from GetOption("M_LAN"), while the lines below use
            // StartupBase.M_LAN. Each name label becomes empty text when its lookup's RowResult is
            // null.
            txtTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();

            txtTkCo.SearchInit();
            txtTkNo.SearchInit();
            txtMaKhach.SearchInit();

            tblTen_tk_co.Text = txtTkCo.RowResult == null ? "" : txtTkCo.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            tblTen_tk_no.Text = txtTkNo.RowResult == null ? "" : txtTkNo.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            lbTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();          

            // View mode only allows confirming, so focus goes to OK. In other modes it goes to the
            // unit code if that is editable, or else to the document date.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                _confirmGridview.pnlButton.btnOk.Focus();
            }
            else
            {
                if (!txtMa_dvcs.IsReadOnly)
                    txtMa_dvcs.IsFocus = true;
                else
                    txtngay_ct.Focus();
            }
            OldTable = ((System.Data.DataView)this.DataContext).ToTable().Copy();

            // When the currency is the base currency, the foreign amount uses the base format and
            // txtTien is read-only, because OK copies the amount into t_tien in that case. For any
            // other currency, the foreign format applies and txtTien can be edited.
            txtTien.Format = StartUp.M_IP_TIEN;
            if (cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
            {
                IsMaNT0.Value = true;
                txtTien_nt.Format = StartUp.M_IP_TIEN;
                txtTien.IsReadOnly = true;
            }
            else
            {
                IsMaNT0.Value = false;
                txtTien_nt.Format = StartUp.M_IP_TIEN_NT;
                txtTien.IsReadOnly = false;
            }
        }

        /// <summary>
        /// Read by arsd0_Closing. It stays false when the window closes any other way than through
        /// the OK handler, which is what triggers deletion of a new voucher.
        /// </summary>
        private bool isOk = false;

        /// <summary>
        /// Handles the confirm panel's OK. Each check below stops at the first failure and focuses
        /// the field at fault. On success it fills the derived columns, saves according to
        /// StartUp.currActionTask, and closes the window.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode saves nothing. isOk is still set so that Closing does not treat this close
            // as a cancel.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                isOk = true;
                this.Close();
                return;
            }
              //Check ----------------------------------------------------------------->
             if (!txtMa_dvcs.CheckLostFocus())
             {
                 ExMessageBox.Show(1671, StartupBase.SysObj, "Chưa vào mã đơn vị!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                 txtMa_dvcs.IsFocus = true;
                 return;
             }
            // The checks run in this order: unit, customer, debit account, credit account, then
            // date. Each shows its message by numeric id and returns, so only one message appears
            // per click.
            if (!txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(1670, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return;
            }
            if (!txtTkNo.CheckLostFocus())
            {
                ExMessageBox.Show(1680, StartupBase.SysObj, "Chưa vào tài khoản nợ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTkNo.IsFocus = true;
                return;
            }
            if (!txtTkCo.CheckLostFocus())
            {
                ExMessageBox.Show(1675, StartupBase.SysObj, "Chưa vào tài khoản có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTkCo.IsFocus = true;
                return;
            }
            // The date is only checked for empty text, not parsed.
            if (txtngay_ct.Text.Trim() == "")
            {
                ExMessageBox.Show(1685, StartupBase.SysObj, "Chưa vào ngày chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct.Focus();
                return;
            }

            // The steps below also set ma_dvcs, ma_ct and status "2", copy dien_giai into
            // dien_giaii, and right-align so_ct. so_ct is trimmed and then padded on the left with
            // spaces to GetDatabaseFieldLength("so_ct"); for example, "15" with a length of 6
            // becomes four spaces followed by "15".
            isOk = true;
            // For the base currency, t_tien takes t_tien_nt1 and t_tien_nt is zeroed. For any
            // other currency, t_tien_nt takes t_tien_nt1 and t_tien keeps its bound value. tien_nt
            // and tien then mirror the two totals.
            if (cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
            {
                ((System.Data.DataView)this.DataContext)[0]["t_tien"] = ((System.Data.DataView)this.DataContext).ToTable().Rows[0]["t_tien_nt1"];
                ((System.Data.DataView)this.DataContext)[0]["t_tien_nt"] = 0;
            }
            else
            {
                ((System.Data.DataView)this.DataContext)[0]["t_tien_nt"] = ((System.Data.DataView)this.DataContext).ToTable().Rows[0]["t_tien_nt1"];
            }
            ((System.Data.DataView)this.DataContext)[0]["tien_nt"] = ((System.Data.DataView)this.DataContext)[0]["t_tien_nt"];
            ((System.Data.DataView)this.DataContext)[0]["tien"] = ((System.Data.DataView)this.DataContext)[0]["t_tien"];
            ((System.Data.DataView)this.DataContext)[0]["ma_dvcs"] = txtMa_dvcs.Text;

            ((System.Data.DataView)this.DataContext)[0]["ma_ct"] = StartUp.Ma_ct;
            ((System.Data.DataView)this.DataContext)[0]["status"] = "2";
            ((System.Data.DataView)this.DataContext)[0]["dien_giaii"] = ((System.Data.DataView)this.DataContext)[0]["dien_giai"];
            ((System.Data.DataView)this.DataContext)[0]["so_ct"] = ((System.Data.DataView)this.DataContext)[0]["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            // The rate is only worked out when the foreign amount is non-zero, which avoids
            // dividing by zero. It is computed from the controls' nValue, not from the row fields
            // just set. Example: 2,300,000 divided by 100 gives a ty_gia of 23,000, rounded to
            // M_ROUND_TY_GIA places.
            if (txtTien_nt.nValue != 0)
            {
                decimal d = 0;
 

                   ((System.Data.DataView)this.DataContext)[0]["ty_gia"] =d=SysFunc.Round(txtTien.nValue / txtTien_nt.nValue,StartUp.M_ROUND_TY_GIA);

                   // When loai_tg is anything other than "1", ty_giaf is the inverse, so a rate of
                   // 23,000 gives 1/23000, about 0.0000435, rounded to M_ROUND_TY_GIAF. When
                   // loai_tg is "1", or the rate is zero, ty_giaf equals ty_gia.
                   if (((System.Data.DataView)this.DataContext)[0]["loai_tg"].ToString() != "1" && d != 0)
                       ((System.Data.DataView)this.DataContext)[0]["ty_giaf"] = SysFunc.Round(1 / d, StartUp.M_ROUND_TY_GIAF);
                   else
                       ((System.Data.DataView)this.DataContext)[0]["ty_giaf"] = d;
            }            
            // View mode returned earlier. Any task other than Edit or Add skips saving and just
            // closes.
            switch (StartUp.currActionTask)
           {
                // Edit stamps only the modify date, time and user. The detail table is updated,
                // the data refreshed and the row reselected only when the header update returns 1.
                case SmDefine.ActionTask.Edit:
                 
                    ((System.Data.DataView)this.DataContext)[0]["date"] = System.DateTime.Now;
                    ((System.Data.DataView)this.DataContext)[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                    ((System.Data.DataView)this.DataContext)[0]["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());


                    // Both rows are located by stt_rec. StartUp.sqlNonUpdatePH is passed through
                    // as the final argument. The DataView is turned into a new table on each call,
                    // so the row passed here reflects the values set above.
                    if (LordeVik.ListFunc.updateRowInDatabaseByKey
                        (StartUp.sqlPHTableName, "stt_rec",
                        OldTable.Rows[0],
                        ((System.Data.DataView)this.DataContext).ToTable().Rows[0]
                        , StartupBase.SysObj,
                        StartUp.sqlNonUpdatePH) == 1
                        )
                    {
                        LordeVik.ListFunc.updateRowInDatabaseByKey(
                                                StartUp.sqlCTTableName, "stt_rec",
                                                OldTable.Rows[0],
                                                ((System.Data.DataView)this.DataContext).ToTable().Rows[0]
                                                , StartupBase.SysObj,
                            StartUp.sqlNonUpdateCT);
                        //update to database
                        //refresh and get current record that we have just edited
                        StartUp.RefreshData();


                        //after refresh the data, we need to find the current updated start edit date record and bring it back
                        //start one by one travel in to find the same
                        for (var i = 0; i < StartUp.oBrowse.frmBrw.oBrowse.Records.Count; i++)
                        {
                            //杜絕cross thread
                            System.Action bring_edited_record = null;

                            // The row is matched to the saved voucher by stt_rec. The loop stops
                            // at the first match. The selection is posted at Background priority,
                            // so it runs after this handler and the Close call have finished.
                            DataRecord dr = StartUp.oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                            if (((System.Data.DataRowView)dr.DataItem)["stt_rec"].ToString().Equals(
                                ((System.Data.DataView)this.DataContext).ToTable().Rows[0]["stt_rec"].ToString()
                                ))
                            {
                                bring_edited_record = () =>
                                {
                                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = dr;
                                 
                                
                                 
                                     
                                }
                                  ;
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, bring_edited_record);
                                break;
                            }
                        }
                    }
                    break;
                // Add stamps the creation fields date0, time0 and user_id0 as well as the modify
                // fields. The header row, which already exists at this point, is updated by key,
                // while the detail row is inserted.
                case SmDefine.ActionTask.Add:
                    //set the record to insert to the database
                    ((System.Data.DataView)this.DataContext)[0]["date0"] = System.DateTime.Now;
                    ((System.Data.DataView)this.DataContext)[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                    ((System.Data.DataView)this.DataContext)[0]["user_id0"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());


                    ((System.Data.DataView)this.DataContext)[0]["date"] = System.DateTime.Now;
                    ((System.Data.DataView)this.DataContext)[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                    ((System.Data.DataView)this.DataContext)[0]["user_id"] = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());

                    //update status = edited into the database
                    if (LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlPHTableName,
                        "stt_rec",
                        OldTable.Rows[0],
                        ((System.Data.DataView)this.DataContext).ToTable().Rows[0]
                        , StartupBase.SysObj,
                         StartUp.sqlNonUpdatePH) == 1
                        )
                    {
                        //insert the changed record into ct table
                        LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlCTTableName,
                                                ((System.Data.DataView)this.DataContext).ToTable().Rows[0]
                                                , StartupBase.SysObj);
                        //update to database
                        //refresh and get current record that we have just edited
                        StartUp.RefreshData();


                        //after refresh the data, we need to find the current updated start edit date record and bring it back
                        //start one by one travel in to find the same
                        for (var i = 0; i < StartUp.oBrowse.frmBrw.oBrowse.Records.Count; i++)
                        {
                            //杜絕cross thread
                            System.Action bring_inserted_record = null;

                            // This search repeats the Edit case: it matches stt_rec in the
                            // refreshed browse and posts the activation of the first match.
                            DataRecord dr = StartUp.oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                            if (((System.Data.DataRowView)dr.DataItem)["stt_rec"].ToString().Equals(
                                ((System.Data.DataView)this.DataContext).ToTable().Rows[0]["stt_rec"].ToString()
                                ))
                            {
                                bring_inserted_record = () =>
                                    {
                                        StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = dr;


                                    }
                                ;
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, bring_inserted_record);

                                break;
                            }
                        }
                    }
                    break;
            }

             // Closing follows. With isOk already true, arsd0_Closing deletes nothing, even when
             // the header update did not return 1.
             this.Close();
        }

        /// <summary>
        /// Clears the customer name first, so a code that does not resolve leaves the label empty
        /// rather than stale.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lbTenKhach.Text = "";
            if (txtMaKhach.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lbTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lbTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            }
        }

        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            // The handler relies on sender being an AutoCompleteTextBox. A null RowResult clears
            // the unit name.
            AutoCompleteTextBox AutoCompleteTextBox1 = sender as AutoCompleteTextBox;
            if (AutoCompleteTextBox1.RowResult == null)
            {
                txtTen_dvcs.Text = "";
                return;
            }
            // If reading a name column fails, the error message goes to the debug output and the
            // label keeps its previous text.
            try
            {
                txtTen_dvcs.Text = (StartupBase.M_LAN.Equals("V") ? AutoCompleteTextBox1.RowResult["ten_dvcs"].ToString() : AutoCompleteTextBox1.RowResult["ten_dvcs2"].ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every close. Only a close without OK in Add mode does anything: it deletes the
        /// voucher whose stt_rec is in the current row. Edit and other modes return. The close
        /// itself is never cancelled.
        /// </summary>
        private void arsd0_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isOk)
            {
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.Add:
                        break;
                    case SmDefine.ActionTask.Edit:
                        return;
                    default:
                        return;
                }
                StartUp.DeleteVoucher(((System.Data.DataView)this.DataContext)[0]["stt_rec"].ToString());
            }
        }

        /// <summary>
        /// Resolves the form's placeholder codes. M_MA_NT gives the current row's currency, and
        /// M_MA_NT0 gives the base-currency option. TRANSLATEOKBUTTON retranslates the confirm
        /// panel and returns the code unchanged. Any other code is returned as it is.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
                return ((System.Data.DataView)this.DataContext)[0]["ma_nt"].ToString();
            else if (code == "TRANSLATEOKBUTTON")
            {
                _confirmGridview.ChangeLanguage(language);
                return code;
            }
            else if (code == "M_MA_NT0")
                return StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            else
                return code;
        }

        /// <summary>
        /// Reruns ChangeLanguage and the same format and read-only switch as Form_Loaded for the
        /// new currency. It then copies loai_tg from the currency lookup, which decides later in OK
        /// whether ty_giaf is inverted. The event argument is not used, so passing null is
        /// acceptable.
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ChangeLanguage();
            txtTien.Format = StartUp.M_IP_TIEN;
            if (cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
            {
                IsMaNT0.Value = true;
                txtTien_nt.Format = StartUp.M_IP_TIEN;
                txtTien.IsReadOnly = true;
            }
            else
            {
                IsMaNT0.Value = false;
                txtTien_nt.Format = StartUp.M_IP_TIEN_NT;
                txtTien.IsReadOnly = false;
            }
            if (cbMa_nt.RowResult != null)
                ((System.Data.DataView)this.DataContext)[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
        }

        /// <summary>
        /// Selecting all the text on focus lets typing replace the whole number.
        /// </summary>
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            // The handler relies on sender being a NumericTextBox.
            NumericTextBox NumericTextBox1 = sender as NumericTextBox;
            NumericTextBox1.SelectAll();
        }

        private void txtTkNo_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A resolved debit account also sets the currency from the account's ma_nt and runs
            // the currency handler directly, so the formats and loai_tg follow the account.
            if (txtTkNo.RowResult != null)
            {
                tblTen_tk_no.Text = StartupBase.M_LAN.Equals("V") ? txtTkNo.RowResult["ten_tk"].ToString() : txtTkNo.RowResult["ten_tk2"].ToString();
                cbMa_nt.Text = txtTkNo.RowResult["ma_nt"].ToString();
                cbMa_nt_PreviewLostFocus(cbMa_nt, null);
            }
            else
                tblTen_tk_no.Text = "";
            // The account table is queried even when the lookup did not resolve. An empty result
            // leaves lbTien_nt unchanged.
            SqlCommand sql = new SqlCommand();
            sql.CommandText = "select ma_nt from dmtk where tk = @tk";
            sql.Parameters.Add("@tk", SqlDbType.NVarChar).Value = txtTkNo.Text.Trim();
            DataSet ds = new System.Data.DataSet();
            ds = StartupBase.SysObj.ExcuteReader(sql);
            if (ds.Tables[0].Rows.Count == 0)
                return;
            String ma_nt = ds.Tables[0].Rows[0][0].ToString().Trim();
            if (StartupBase.M_LAN == "V")
            {
                lbTien_nt.Text = ma_nt.Equals("VND") ? "Tiền VND" : "Tiền USD";
            }
            else
            {
                lbTien_nt.Text = ma_nt.Equals("VND") ? "Amount VND" : "Amount USD";
            }
        }

        private void txtTkCo_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTkCo.RowResult != null)
                tblTen_tk_co.Text = StartupBase.M_LAN.Equals("V") ? txtTkCo.RowResult["ten_tk"].ToString() : txtTkCo.RowResult["ten_tk2"].ToString();
            else
                tblTen_tk_co.Text = "";
        }

        /// <summary>
        /// Copies the foreign amount into the base amount when the base amount is still zero or the
        /// currency is the base one. Example: with a foreign currency, a base amount that is
        /// already 2,300,000 is left as it is.
        /// </summary>
        private void txtTien_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTien.nValue == 0 || cbMa_nt.Text.Equals(StartupBase.SysObj.GetOption("M_MA_NT0").ToString()))
                txtTien.Value = txtTien_nt.Value;
        }
    }
}
