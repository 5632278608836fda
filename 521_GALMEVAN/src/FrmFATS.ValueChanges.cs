/*
 * Adds and edits detail rows of the asset grids through the FrmDctang dialog, handles the
 * txtkieu_kh keyboard flag and the depreciation end date, colours grid rows, fills lookup labels
 * and switches toolbar buttons per tab. New_tg_ts and Edit_tg_ts follow the same path: copy grid
 * data into a detached one-row table, show the dialog, derive nam and ky from ngay_tg, write to
 * SQL, then merge the result back into the grid's DataTable. FormMain_PreviewKeyDown stores a bool
 * in txtkieu_kh.Tag, and IsEnterToPassObject reads it back. InitToolbar registers button arrays in
 * ItemList under tab names, and OnTabChanged uses the shared olditem field to hide one tab's
 * buttons and show the next tab's.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using SmVoucherLib;
using LorlaNor;
using SmDefine;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace GALMEVAN
{
    public partial class FrmFATS : FormTrans
    {
        /// <summary>
        /// Creates a new record for the asset given by so_the_ts in the first row of DsTrans. The
        /// dialog edits a row with the grid's schema. Only after a true result does the method fill
        /// defaults, set id from GetCtdmtsNextID, run Fats_Them_tg_ts and append the first returned
        /// row to the grid's table. If the dialog is cancelled, nothing is written.
        /// </summary>
        private void New_tg_ts(string tang_giam, DataGridView grdview)
        {
            FrmDctang Dctang = new FrmDctang();


            #region Khoi tao
            // The grid must be bound to a DataView, because its underlying Table is what later
            // receives the saved row.
            DataView RS = grdview.DataSource as DataView;
            DataTable tableFilter = RS.Table;

            // Clone copies only the schema, so the dialog works on a detached row and the grid
            // table stays untouched unless the save completes.
            DataTable dtS = tableFilter.Clone();
            DataRow row = dtS.NewRow();
            dtS.Rows.Add(row);
            // dtS holds exactly one row, so whatever the dialog binds to ends up in the local
            // variable row.
            Dctang.DataContext = dtS.DefaultView;
            Dctang.Mode = ActionTask.Save;
            Dctang.Tang_giam = tang_giam;
            #endregion

            // ShowDialog returns a nullable bool. Only an explicit true continues, so closing the
            // window or returning false discards the new row.
            bool? chkdel = Dctang.ShowDialog();
            if (chkdel != null && chkdel == true)
            {

                // Reads the asset number from the first row of the first DsTrans table's default
                // view, so that view must hold at least one row.
                string so_the_ts = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();
                // Replaces a missing ma_nv with an empty string, so the @Ma_nv parameter always
                // carries a string instead of DBNull.
                if (row["ma_nv"] == null || row["ma_nv"] == DBNull.Value) row["ma_nv"] = "";
                //making nam ky
                if (tang_giam != "TANG")
                {
                    
                    // For any tang_giam other than "TANG", ngay_kh is overwritten with ngay_tg, so
                    // a value typed for ngay_kh in the dialog is not kept.
                    row["ngay_kh"] = row["ngay_tg"];
                }
                // If ngay_tg is DBNull or not a DateTime, the cast throws and the empty catch
                // leaves nam and ky as the dialog left them, which may be DBNull.
                try
                {
                    DateTime ngay = (DateTime)row["ngay_tg"];
                    row["nam"] = NgayTC.GetYearOfDate(ngay);
                    row["ky"] = NgayTC.GetPeriodOfDate(ngay);
                }
                catch (Exception)
                {
                }

                // The id is written into the row before Updatectts runs and before the parameters
                // are built, so both see it.
                int ctdmts_id = GetCtdmtsNextID(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString());
                row["id"] = ctdmts_id;
                Updatectts(dtS);

                // The procedure call lists nineteen parameters, and the Parameters.Add calls below
                // supply a value for each of them from the row, the asset number or the current
                // user.
                SqlCommand cmd = new SqlCommand("EXEC Fats_Them_tg_ts @Tang_giam, @so_the_ts, " +
                                        "@Ma_tg_ts, @Ngay_tg, @Ngay_ct, @So_ct, @Dien_giai, @Nguyen_gia, @Gt_da_kh," +
                                        "	@Gt_cl, @Gt_kh_ky, @So_ky, @Ngay_kh, @Ngay_thoi_kh, @Ma_nv, @User_id, @Nam, @Ky, @Id");
                cmd.Parameters.Add("@Tang_giam", SqlDbType.VarChar).Value = tang_giam;
                cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                cmd.Parameters.Add("@Ma_tg_ts", SqlDbType.VarChar).Value = row["ma_tg_ts"];
                cmd.Parameters.Add("@Ngay_tg", SqlDbType.SmallDateTime).Value = row["ngay_tg"];
                cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = row["ngay_ct"];
                cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = row["so_ct"];
                cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = row["dien_giai"];
                cmd.Parameters.Add("@Nguyen_gia", SqlDbType.Decimal).Value = row["nguyen_gia"];
                cmd.Parameters.Add("@Gt_da_kh", SqlDbType.Decimal).Value = row["gt_da_kh"];
                cmd.Parameters.Add("@Gt_cl", SqlDbType.Decimal).Value = row["gt_cl"];
                cmd.Parameters.Add("@Gt_kh_ky", SqlDbType.Decimal).Value = row["gt_kh_ky"];
                cmd.Parameters.Add("@So_ky", SqlDbType.Int).Value = row["so_ky"];
                cmd.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = row["ngay_kh"];
                cmd.Parameters.Add("@ngay_thoi_kh", SqlDbType.SmallDateTime).Value = row["ngay_thoi_kh"];
                cmd.Parameters.Add("@Ma_nv", SqlDbType.VarChar).Value = row["ma_nv"];
                // The user id comes from the first row of UserInfo, the same source Edit_tg_ts
                // uses for its audit columns.
                cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = row["nam"];
                cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = row["ky"];
                cmd.Parameters.Add("@Id", SqlDbType.Int).Value = row["id"];

                // ExcuteReader returns a DataSet, and only its first table is used below, as the
                // saved row to show in the grid.
                DataSet objDS = Sql.ExcuteReader(cmd);

                dtS.Clear();
                // dtS is cleared first so the merge leaves only the returned rows.
                // MissingSchemaAction.Ignore drops any returned column that the grid table lacks
                // instead of adding it.
                dtS.Merge(objDS.Tables[0], true, System.Data.MissingSchemaAction.Ignore);
                // If the procedure returns no rows, the method leaves the grid table unchanged.
                if (dtS.Rows.Count == 0) return;
                // The row is added by value through ItemArray because a DataRow already in dtS
                // cannot be added to a second table. AcceptChanges then marks the grid table
                // unchanged.
                tableFilter.Rows.Add(dtS.Rows[0].ItemArray);
                tableFilter.AcceptChanges();
            }
        }

        /// <summary>
        /// Edits or views the grid's active record in FrmDctang. A true result in Edit mode stamps
        /// audit columns, runs an UPDATE on ctdmts keyed by id and copies the edited values back
        /// into the grid row. View mode never writes, whatever the dialog returns.
        /// </summary>
        private void Edit_tg_ts(string tang_giam, DataGridView grdview, ActionTask mode)
        {
            // With no active record the method returns before any dialog is created.
            if (grdview.ActiveRecord == null) return;
            FrmDctang Dctang = new FrmDctang();            

            Dctang.Mode = mode;
            Dctang.Tang_giam = tang_giam;

            DataRecord rcd = grdview.ActiveRecord as DataRecord;
            DataRowView rs = rcd.DataItem as DataRowView;

            DataView RS = grdview.DataSource as DataView;
            DataTable tableFilter = RS.Table;

            DataTable dtS = tableFilter.Clone();
            DataRow row = dtS.NewRow();            
            // Copying ItemArray into a detached row means that cancelling the dialog leaves the
            // grid's own row unchanged.
            row.ItemArray = rs.Row.ItemArray;
            dtS.Rows.Add(row);
            Dctang.DataContext = dtS.DefaultView;

            bool? chkdel = Dctang.ShowDialog();
            if (chkdel != null && chkdel == true)
            {
                // The dialog may return true in View mode, but nothing is saved or copied back.
                if (mode == ActionTask.View) return;                

                string so_the_ts = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();
                // Same defaulting as in New_tg_ts, so @Ma_nv never gets DBNull.
                if (row["ma_nv"] == null || row["ma_nv"] == DBNull.Value) row["ma_nv"] = "";
                //making nam ky
                try
                {
                    DateTime ngay = (DateTime)row["ngay_tg"];
                    row["nam"] = NgayTC.GetYearOfDate(ngay);
                    row["ky"] = NgayTC.GetPeriodOfDate(ngay);
                }
                catch (Exception)
                {
                }
                Updatectts(dtS);

                string sql = "";
                // The two branches write different column sets: "TANG" stamps the *_tang audit
                // columns and leaves ngay_thoi_kh alone, while every other value stamps the *_giam
                // columns, copies ngay_tg into ngay_kh and also writes ngay_thoi_kh.
                if (tang_giam == "TANG")
                {
                    row["date_tang"] = DateTime.Now.Date;
                    // Time is stored as a 24-hour "HH:mm:ss" string, so a quarter past two in the
                    // afternoon becomes 14:15:00.
                    row["time_tang"] = DateTime.Now.ToString("HH:mm:ss");
                    row["user_id_tang"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                    // user_name_tang is set only on the local row and is not in the UPDATE, so it
                    // reaches the grid through the copy-back but not the database.
                    row["user_name_tang"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                    sql = "UPDATE ctdmts SET Ma_tg_ts = @Ma_tg_ts, Ngay_tg = @Ngay_tg, \r\n                    Ngay_ct = @Ngay_ct,So_ct = @So_ct,Dien_giai = @Dien_giai,\r\n                    Nguyen_gia = @Nguyen_gia,Gt_da_kh = @Gt_da_kh,Gt_cl = @Gt_cl,Gt_kh_ky = @Gt_kh_ky, \r\n                    nam = @Nam, ky = @Ky, \r\n                    So_ky = @So_ky, Ngay_kh = @Ngay_kh, ma_nv = @Ma_nv,\r\n                    date_tang = @Date, time_tang = @Time, user_id_tang = @User_id WHERE id = @Id";
                }
                else
                {
                    row["date_giam"] = DateTime.Now.Date;
                    row["time_giam"] = DateTime.Now.ToString("HH:mm:ss");
                    row["user_id_giam"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                    row["user_name_giam"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                    // Done before the parameters are built, so @Ngay_kh sends the copied ngay_tg.
                    row["ngay_kh"] = row["ngay_tg"];

                    sql = "UPDATE ctdmts SET Ma_tg_ts = @Ma_tg_ts, Ngay_tg = @Ngay_tg, \r\n                    Ngay_ct = @Ngay_ct,So_ct = @So_ct,Dien_giai = @Dien_giai,\r\n                    Nguyen_gia = @Nguyen_gia,Gt_da_kh = @Gt_da_kh,Gt_cl = @Gt_cl,Gt_kh_ky = @Gt_kh_ky, \r\n                    nam = @Nam, ky = @Ky, \r\n                    So_ky = @So_ky,  Ngay_kh = @Ngay_kh, ngay_thoi_kh = @Ngay_thoi_kh, ma_nv = @Ma_nv,\r\n                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id WHERE id = @Id";
                }
                // Both statements share one parameter list. @ngay_thoi_kh is added in both
                // branches, but only the non-"TANG" statement refers to it.
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@Ma_tg_ts", SqlDbType.VarChar).Value = row["ma_tg_ts"];
                cmd.Parameters.Add("@Ngay_tg", SqlDbType.SmallDateTime).Value = row["ngay_tg"];
                cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = row["ngay_ct"];
                cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = row["so_ct"];
                cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = row["dien_giai"];
                cmd.Parameters.Add("@Nguyen_gia", SqlDbType.Decimal).Value = row["nguyen_gia"];
                cmd.Parameters.Add("@Gt_da_kh", SqlDbType.Decimal).Value = row["gt_da_kh"];
                cmd.Parameters.Add("@Gt_cl", SqlDbType.Decimal).Value = row["gt_cl"];
                cmd.Parameters.Add("@Gt_kh_ky", SqlDbType.Decimal).Value = row["gt_kh_ky"];
                cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = row["nam"];
                cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = row["ky"];
                cmd.Parameters.Add("@So_ky", SqlDbType.Int).Value = row["so_ky"];
                cmd.Parameters.Add("@Ngay_kh", SqlDbType.SmallDateTime).Value = row["ngay_kh"];
                cmd.Parameters.Add("@ngay_thoi_kh", SqlDbType.SmallDateTime).Value = row["ngay_thoi_kh"];
                cmd.Parameters.Add("@Ma_nv", SqlDbType.VarChar).Value = row["ma_nv"];
                // @Date and @Time read whichever audit column the chosen branch has just stamped,
                // so they always match the row.
                cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = row[tang_giam == "TANG" ? "date_tang" : "date_giam"];
                cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = row[tang_giam == "TANG" ? "time_tang" : "time_giam"];
                cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                cmd.Parameters.Add("@Id", SqlDbType.Int).Value = row["id"];
                
                // Runs with no check of the affected row count. If no ctdmts row has this id, the
                // grid is still updated below.
                Sql.ExcuteNonQuery(cmd);


                // Copies the edited values back into the grid's own DataRow, and AcceptChanges
                // then clears its modified state.
                rs.Row.ItemArray = row.ItemArray;
                tableFilter.AcceptChanges();
            }
        }

        //For keyboard shortcut buttons
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any Up or Down key from txtkieu_kh sets its Tag to false, and every other key sets
            // it to true. IsEnterToPassObject reads this flag to decide whether Enter passes focus
            // on from that control.
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    if (e.OriginalSource == txtkieu_kh || e.Source == txtkieu_kh)
                    {
                        txtkieu_kh.Tag = false;
                    }
                    break;
                default:
                    txtkieu_kh.Tag = true;
                    break;
            }
        }

        /// <summary>
        /// For txtkieu_kh the answer is the bool stored in its Tag by FormMain_PreviewKeyDown;
        /// every other sender falls back to the FormTrans rule.
        /// </summary>
        protected override bool IsEnterToPassObject(Object sender)
        {
            if (sender == txtkieu_kh)
            {
                return (bool)txtkieu_kh.Tag;               
            }
            else
                return base.IsEnterToPassObject(sender);
        }
        
        /// <summary>
        /// A change in the start date recomputes the end date.
        /// </summary>
        private void txtngay_kh0_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Tinh_ngay_kt_kh();
        }

        /// <summary>
        /// A change in the period count recomputes the end date as well.
        /// </summary>
        private void txtso_ky_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Tinh_ngay_kt_kh();
        }

        /// <summary>
        /// Applies the txtkieu_kh value. "3" unlocks txttl_kh_nhanh and txtso_ky_kh0 and shows the
        /// gt_da_kh0 column, while any other value locks them and hides it. "2" clears the end
        /// date. For any other value, the end date becomes txtngay_kh0 plus txtso_ky_kh months,
        /// minus one day.
        /// </summary>
        private void Tinh_ngay_kt_kh()
        {
            if (this.txtkieu_kh.Value == null) return;
            // In View mode the method returns before changing read-only flags, column visibility
            // or the end date.
            if (currActionTask == ActionTask.View) return;
            if (this.txtkieu_kh.Value.ToString() == "3") // Keo nhanh           
            {
                this.txttl_kh_nhanh.IsReadOnly = false;
                this.txtso_ky_kh0.IsReadOnly = false;
                this.txttl_kh_nhanh.IsTabStop = true;
                this.txtso_ky_kh0.IsTabStop = true;
                this.GrdCt.FieldLayouts[0].Fields["gt_da_kh0"].Visibility = Visibility.Visible;
            }
            else // = 1 or 2
            {
                this.txttl_kh_nhanh.IsReadOnly = true;
                this.txtso_ky_kh0.IsReadOnly = true;
                this.txttl_kh_nhanh.IsTabStop = false;
                this.txtso_ky_kh0.IsTabStop = false;
                this.GrdCt.FieldLayouts[0].Fields["gt_da_kh0"].Visibility = Visibility.Collapsed;
            }

            // This check runs after the lock and unlock step, so "2" still hides gt_da_kh0 before
            // clearing txtngay_kt_kh.
            if (this.txtkieu_kh.Value.ToString() == "2") // Ko khau hao
            {
                this.txtngay_kt_kh.Value = DBNull.Value;
                return;
            }

            // Without a start date the end date keeps its current value.
            if (this.txtngay_kh0.Value == null || this.txtngay_kh0.Value == DBNull.Value) return;
            DateTime CurrentDateTime = txtngay_kh0.dValue;
            int numberOfMonths = (int)txtso_ky_kh.nValue;
            // The end date is written only once isloaded is true, while the lock and visibility
            // changes above happen anyway. For example, a start on the 15th with 12 periods ends
            // on the 14th of the same month a year later. AddMonths clamps to shorter months, so a
            // start on the 31st plus one period gives the day before that month's last day.
            if (isloaded)
                this.txtngay_kt_kh.Value = CurrentDateTime.AddMonths(numberOfMonths).AddDays(-1);
        }

        /// <summary>
        /// set color and bold for xamdatagrid's row
        /// </summary>
        /// <param name="oBrowse">name of object browse</param>
        /// <param name="ColumnTag">the tag of column that we want to compare</param>
        /// <param name="ArrValue">the string list of data of tag that we want, ex. value_1;value_2;value_3...</param>
        /// <param name="color">Target color that we want</param>
        /// <param name="IsBold">if true, set bold</param>
        public void SetRowColorByTag(XamDataGrid oBrowse, string ColumnTag, string ArrValue, Color color, bool IsBold)
        {
            // Builds a new cell-area style on top of the grid's current one, or on top of the
            // Office2k7Blue theme style when none is set. The style adds one DataTrigger per
            // ';'-separated value in ArrValue, so "A;B" yields two triggers and an empty ArrValue
            // yields one trigger for the empty string. The result replaces
            // DataRecordCellAreaStyle, so a later call stacks on top of this style through
            // BasedOn.
            Style cellAreaStyle = oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            Style style = new Style(typeof(DataRecordCellArea));


            if (cellAreaStyle == null)
            {
                style.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                style.BasedOn = cellAreaStyle;
            }

            // RelativeSource Self makes the binding start at the DataRecordCellArea, so the path
            // walks to that record's data item and reads the ColumnTag property.
            Binding b = new Binding("Record.DataItem." + ColumnTag);
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            // The same Binding and Setter instances are shared by every trigger instead of being
            // built again in the loop.
            Setter setter = new Setter(Control.ForegroundProperty, new SolidColorBrush(color));
            Setter setter1 = new Setter(Control.FontWeightProperty, FontWeights.Bold);

            string[] aData = ArrValue.Split(new char[] { ';' });            
            DataTrigger[] aTrigger = new DataTrigger[aData.Length];            

            for (int i = 0; i < aData.Length; i++)
            {
                aTrigger[i] = new DataTrigger();
                aTrigger[i].Binding = b;
                aTrigger[i].Value = aData[i];
                aTrigger[i].Setters.Add(setter);

                // Bold is added as a second setter on the same trigger, so it applies only to rows
                // whose value matches.
                if (IsBold)
                {
                    aTrigger[i].Setters.Add(setter1);
                }
                style.Triggers.Add(aTrigger[i]);
            }


            // A failure to assign the style is logged through ErrorLog.CatchMessage and not
            // rethrown, so the grid keeps its previous style.
            try
            {
                oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = style;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Fills the label from the lookup's RowResult, using ten_nh_ts when M_LAN is "V" and
        /// ten_nh_ts2 otherwise. With no result, the label is cleared.
        /// </summary>
        private void txtnh_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_ts.RowResult != null)
            {
                //ten_nh_ts
                if (StartUpTrans.M_LAN == "V")
                    lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts"].ToString();
                else
                    lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts2"].ToString();
            }
            else lblTen_nh_ts.Text = "";
        }

        private void txtma_bpts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the txtnh_ts handler, a missing RowResult returns without clearing
            // lblTen_bpts, so the label keeps its previous text.
            if (txtma_bpts.RowResult == null) return;
            // ma_bpht from the lookup fills txtbpht only when that box is blank, so a value
            // already entered is kept.
            if (txtbpht.Text.Trim() == "")
                txtbpht.Text = txtma_bpts.RowResult["ma_bpht"].ToString();

            //ten_bpts
            if (StartUpTrans.M_LAN == "V")
                lblTen_bpts.Text = txtma_bpts.RowResult["ten_bpts"].ToString();
            else
                lblTen_bpts.Text = txtma_bpts.RowResult["ten_bpts2"].ToString();


        }

        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both tab controls send their selection changes through OnTabChanged, so they share the
        /// single olditem field.
        /// </summary>
        private void TabInforPh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnTabChanged(e);

        }

        private void TabInforCt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnTabChanged(e);
        }

        //Set toolbar button by tabitem
        private void OnTabChanged(SelectionChangedEventArgs e)
        {
            // Only a TabItem counts as the new tab. Otherwise newitem stays null, the previous
            // tab's buttons are still hidden, and olditem becomes null.
            TabItem newitem = null;
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is TabItem) newitem = (TabItem)e.AddedItems[0];
            if (olditem != null) SetToolbarState(olditem.Name, Visibility.Collapsed);
            if (newitem != null) SetToolbarState(newitem.Name, Visibility.Visible);
            olditem = newitem;
        }

        /// <summary>
        /// Does nothing when Menu_type is "KBTS" or when the name is not a key in ItemList. Keys
        /// are compared exactly, so a TabItem Name must match the key given in its Init_* method.
        /// </summary>
        private void SetToolbarState(string name, Visibility state)
        {
            if (StartUp.Menu_type == "KBTS")
                return;
            if (!ItemList.Any(i => i.Key == name))
                return;
            // The entry is cast to UIElement[], the type every Init_* method stores. Every element
            // of the array gets the same Visibility.
            UIElement[] a = (UIElement[])ItemList[name];
            if (a == null) return;
            foreach (UIElement ob in a)
                ob.Visibility = state;
        }

        /// <summary>
        /// Hides each existing toolbar child except btnTemplate and btnCalculator, then lets each
        /// Init_* method insert its tab's buttons, all collapsed until OnTabChanged shows them.
        /// Each call inserts new buttons, so running this again would add a second set.
        /// </summary>
        private void InitToolbar()
        {

            StackPanel sp = (StackPanel)Toolbar.Content;

            // Every child of the StackPanel is treated as a FrameworkElement so its Name can be
            // checked.
            foreach (FrameworkElement item in sp.Children)
            {
                if ((item.Name == "btnTemplate") || (item.Name == "btnCalculator"))
                    continue;
                item.Visibility = Visibility.Collapsed;
            }

            #region Thoong tin phu _Start
            // Each method inserts at index 1, so buttons from later calls sit to the left of those
            // from earlier ones. Only one tab's set is visible at a time.
            Init_tabDcts_Toolbar(sp);
            #endregion Thoong tin phu _End

            #region Tam dung khau hao _Start
            Init_tabTamdung_Toolbar(sp);
            #endregion Tam dung khau hao _End

            #region Giam tai san _Start
            Init_TabGiamts_Toolbar(sp);
            #endregion Giam tai san _End

            #region Giai the tai san _Start
            Init_tabThoikc_Toolbar(sp);
            #endregion Giai the tai san _End

            #region Hong tai san
            Init_tiHT_Toolbar(sp);
            #endregion
            #region Tăng giá trị tài sản
            Init_tabTanggtts_Toolbar(sp);
            #endregion

            #region Giàm giá trị tài sản
            Init_tabGiamgtts_Toolbar(sp);
            #endregion

        }


        /// <summary>
        /// Khoi tao toolbar cua tabDcts
        /// </summary>
        /// <param name="parent"></param>
        private void Init_tabDcts_Toolbar(StackPanel parent)
        {
            //delete
            ToolBarButton btDel = new ToolBarButton();
            // Buttons are inserted at index 1 in the order Delete, View, Edit, New, so they end up
            // displayed as New, Edit, View, Delete after the first child.
            btDel.BorderBrush = Brushes.Transparent;
            btDel.Name = "btnDel";
            btDel.Text = "Xóa";
            btDel.ToolTip = "F8";
            btDel.ImagePath = @"VoucherToolBarImages\Delete.png";
            btDel.Visibility = Visibility.Collapsed;
            // Each button's Click runs this tab's DelDcts, EditDcts or NewDcts. View and Edit
            // share EditDcts and differ only in the ActionTask passed.
            btDel.Click += (s, e) => { DelDcts(); };
            parent.Children.Insert(1, btDel);

            //view
            ToolBarButton btView = new ToolBarButton();
            btView.BorderBrush = Brushes.Transparent;
            btView.Name = "btnView";
            btView.Text = "Xem";
            btView.ToolTip = "F2";
            btView.ImagePath = @"VoucherToolBarImages\View.png";
            btView.Visibility = Visibility.Collapsed;
            btView.Click += (s, e) => { EditDcts(ActionTask.View); };
            parent.Children.Insert(1, btView);

            //Edit
            ToolBarButton btEdit = new ToolBarButton();
            btEdit.BorderBrush = Brushes.Transparent;
            btEdit.Name = "btnEdit";
            btEdit.Text = "Sửa";
            btEdit.ToolTip = "F3";
            btEdit.ImagePath = @"VoucherToolBarImages\Edit.png";
            btEdit.Visibility = Visibility.Collapsed;
            btEdit.Click += (s, e) => { EditDcts(ActionTask.Edit); };
            parent.Children.Insert(1, btEdit);

            //New
            ToolBarButton btNew = new ToolBarButton();
            btNew.BorderBrush = Brushes.Transparent;
            btNew.Name = "btnNew";
            btNew.Text = "Thêm";
            btNew.ToolTip = "F4";
            btNew.ImagePath = @"VoucherToolBarImages\AddNew.png";
            btNew.Visibility = Visibility.Collapsed;
            btNew.Click += (s, e) => { NewDcts(); };
            // The array is stored in ItemList under "tabDcts", which must equal the TabItem's Name
            // for SetToolbarState to find these buttons.
            parent.Children.Insert(1, btNew);

            //Location localization
            ItemList.Add("tabDcts", new UIElement[] { btView, btEdit, btDel, btNew });
        }


        /// <summary>
        /// Khoi tao toolbar cua tabTamdung
        /// </summary>
        /// <param name="parent"></param>
        private void Init_tabTamdung_Toolbar(StackPanel parent)
        {
            //delete
            ToolBarButton btDel = new ToolBarButton();
            // Same layout and insert order as the tabDcts set, with the buttons wired to
            // DelTamdung, EditTamdung and NewTamdung and stored in ItemList under "tabTamdung".
            btDel.BorderBrush = Brushes.Transparent;
            btDel.Name = "btnDel";
            btDel.Text = "Xóa";
            btDel.ToolTip = "F8";
            btDel.ImagePath = @"VoucherToolBarImages\Delete.png";            
            btDel.Visibility = Visibility.Collapsed;
            btDel.Click += (s, e) => { DelTamdung(); };
            parent.Children.Insert(1, btDel);

            //view
            ToolBarButton btView = new ToolBarButton();
            btView.BorderBrush = Brushes.Transparent;
            btView.Name = "btnView";
            btView.Text = "Xem";
            btView.ToolTip = "F2";
            btView.ImagePath = @"VoucherToolBarImages\View.png";
            btView.Visibility = Visibility.Collapsed;
            btView.Click += (s, e) => { EditTamdung(ActionTask.View); };
            parent.Children.Insert(1, btView);

            //Edit
            ToolBarButton btEdit = new ToolBarButton();
            btEdit.BorderBrush = Brushes.Transparent;
            btEdit.Name = "btnEdit";
            btEdit.Text = "Sửa";
            btEdit.ToolTip = "F3";
            btEdit.ImagePath = @"VoucherToolBarImages\Edit.png";
            btEdit.Visibility = Visibility.Collapsed;
            btEdit.Click += (s, e) => { EditTamdung(ActionTask.Edit); };
            parent.Children.Insert(1, btEdit);

            //New
            ToolBarButton btNew = new ToolBarButton();
            btNew.BorderBrush = Brushes.Transparent;
            btNew.Name = "btnNew";
            btNew.Text = "Thêm";
            btNew.ToolTip = "F4";
            btNew.ImagePath = @"VoucherToolBarImages\AddNew.png";            
            btNew.Visibility = Visibility.Collapsed;
            btNew.Click += (s, e) => { NewTamdung(); };
            parent.Children.Insert(1, btNew);

            //Location localization
            ItemList.Add("tabTamdung", new UIElement[] { btView, btEdit, btDel, btNew });
        }

        /// <summary>
        /// Registers only View, Edit and Delete, with no New button. All three call EditGiamts with
        /// a different ActionTask, Delete included, and are stored in ItemList under "TabGiamts",
        /// which has a capital T unlike the other keys.
        /// </summary>
        private void Init_TabGiamts_Toolbar(StackPanel parent)
        {
            //delete
            ToolBarButton btDel = new ToolBarButton();
            btDel.BorderBrush = Brushes.Transparent;
            btDel.Name = "btnDel";
            btDel.Text = "Xóa";
            btDel.ToolTip = "F8";
            btDel.ImagePath = @"VoucherToolBarImages\Delete.png";
            btDel.Visibility = Visibility.Collapsed;
            btDel.Click += (s, e) => { EditGiamts(ActionTask.Delete); };
            parent.Children.Insert(1, btDel);

            //view
            ToolBarButton btView = new ToolBarButton();
            btView.BorderBrush = Brushes.Transparent;
            btView.Name = "btnView";
            btView.Text = "Xem";
            btView.ToolTip = "F2";
            btView.ImagePath = @"VoucherToolBarImages\View.png";
            btView.Visibility = Visibility.Collapsed;
            btView.Click += (s, e) => { EditGiamts(ActionTask.View); };
            parent.Children.Insert(1, btView);

            //Edit
            ToolBarButton btEdit = new ToolBarButton();
            btEdit.BorderBrush = Brushes.Transparent;
            btEdit.Name = "btnEdit";
            btEdit.Text = "Sửa";
            btEdit.ToolTip = "F3";
            btEdit.ImagePath = @"VoucherToolBarImages\Edit.png";
            btEdit.Visibility = Visibility.Collapsed;
            btEdit.Click += (s, e) => { EditGiamts(ActionTask.Edit); };
            parent.Children.Insert(1, btEdit);

            //Location localization
            ItemList.Add("TabGiamts", new UIElement[] { btView, btEdit, btDel });
        }
    }
}
