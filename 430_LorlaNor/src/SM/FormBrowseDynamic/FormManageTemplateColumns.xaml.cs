/*
 * Lets the user pick, save or delete a column template for the procedure in
 * FormBrowseDynamic.procedure and the language StartupBase.M_LAN. Load reads the templates from
 * dynamicreport, flags the one this user last chose via dmbcuser, and selects a row in
 * GrdTemplate. btnLoad stores the new choice and copies its browse, select_cols, join_clauses and
 * id into public fields, which the caller reads after the form closes. btnEdit passes the current
 * column settings to FrmSaveListColumns and then reloads. btnDelete removes a template but refuses
 * to remove the last one.
 */
namespace LorlaNor.SM.FormBrowseDynamic
{
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Data.SqlClient;
    /// <summary>
    /// Binding converter that shows an element only for a value of 1. UnsetValue, DBNull and any
    /// other number give Hidden, which keeps the element's layout space.
    /// </summary>
    internal class ButtonChitietConverter : System.Windows.Data.IValueConverter
    {
        #region Support Method

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != System.Windows.DependencyProperty.UnsetValue && value != DBNull.Value && System.Convert.ToInt16(value) == 1)
            {
                return Visibility.Visible;
            }
            else
                return Visibility.Hidden;
        }
        /// <summary>
        /// The converter is one-way; any binding that writes back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
    /// <summary>
    /// Interaction logic for FormManageTemplateColumns.xaml
    /// </summary>
    public partial class FormManageTemplateColumns : Form
    {
        /// <summary>
        /// Holds the templates for the current procedure and language, ordered by stt, plus the
        /// extra columns ischoose and ten_mau. It is rebuilt on every Load and is the grid's data
        /// source.
        /// </summary>
        private DataTable tbTruong;
        /// <summary>
        /// btnEdit hands _select, _join and _vbrowse to FrmSaveListColumns, and btnLoad overwrites
        /// them from the chosen row.
        /// </summary>
        public string _select;
        public string _join;
        public string _vbrowse;
        public string _id;
        /// <summary>The user saved the current columns as a template (btnEdit).</summary>
        public bool isSave;
        /// <summary>The user chose a template (btnLoad).</summary>
        public bool isSelectFunction;
        public FormManageTemplateColumns()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
        }
        private void Load()
        {
            // ischoose is 1 when dmbcuser has a row for this user, procedure and template id, and
            // NULL otherwise. user_name and procedure are matched with LIKE, so they act as
            // patterns.
            SqlCommand cmdFields = new SqlCommand(@"select a.*,(select 1 from dmbcuser b WHERE a.[procedure] = b.ma_file AND b.user_name LIKE @user_name AND a.id = b.id) as ischoose from dynamicreport a where a.[procedure] LIKE @procedure AND LAN = @lan ORDER BY a.stt");
            cmdFields.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            cmdFields.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
            cmdFields.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
            tbTruong = Sql.ExcuteReader(cmdFields).Tables[0];
            // ten_mau is a display label: mau "0" shows "VND", and any other value shows the
            // foreign-currency label for the current language.
            tbTruong.Columns.Add("ten_mau", typeof(string));
            for (int i = 0; i < tbTruong.Rows.Count; i++)
            {
                if(StartupBase.M_LAN =="V")
                {
                    if (tbTruong.Rows[i]["mau"].ToString() == "0") tbTruong.Rows[i]["ten_mau"] = "VND"; else tbTruong.Rows[i]["ten_mau"] = "Ngoại tệ";
                }
                else
                {
                    if (tbTruong.Rows[i]["mau"].ToString() == "0") tbTruong.Rows[i]["ten_mau"] = "VND"; else tbTruong.Rows[i]["ten_mau"] = "FC";
                }
                
            }
            GrdTemplate.DataSource = tbTruong.DefaultView;
            // Chooses the row to select: the last row with ischoose set, else the first row with
            // default "1", else row 0. For example, rows (ischoose 1), (ischoose 1), (default 1)
            // select row 1, because the first loop does not stop at its first match.
            if (tbTruong.Rows.Count >= 1) 
            {
                int v_index = -1;
                for (int i = 0; i < tbTruong.Rows.Count; i++) {
                    if (tbTruong.Rows[i]["ischoose"] != DBNull.Value) {
                        v_index = i;
                    }       
                }
                if (v_index == -1) for (int i = 0; i < tbTruong.Rows.Count; i++) {
                    if (tbTruong.Rows[i]["default"].ToString().Trim() == "1")
                    {
                        v_index = i;
                        break;
                    }
                }
                if (v_index == -1) v_index = 0;
                GrdTemplate.ActiveRecord = GrdTemplate.Records[v_index];
            }
            GrdTemplate.Focus();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (GrdTemplate.ActiveRecord != null)
            {
                DataRecord temp = this.GrdTemplate.ActiveRecord as DataRecord;
                DataRowView _temFocus = temp.DataItem as DataRowView;
                // Deleting and then inserting in one batch leaves one chosen template per user and
                // procedure, so the next Load flags only this id.
                SqlCommand cmdDelete = new SqlCommand("DELETE dmbcuser WHERE [ma_file] = @procedureUpdate AND user_name = @user_nameUpdate; INSERT INTO dmbcuser(ma_file,user_name,id) VALUES(@ma_file,@user_name,@id);");
                cmdDelete.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                cmdDelete.Parameters.Add("@user_nameUpdate", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                cmdDelete.Parameters.Add("@ma_file", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                cmdDelete.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                cmdDelete.Parameters.Add("@id", SqlDbType.Int).Value = _temFocus["id"];
                Sql.ExcuteNonQuery(cmdDelete);
                // These fields and isSelectFunction are set only here, after the choice has been
                // written to dmbcuser.
                _vbrowse = _temFocus["browse"].ToString();
                _select = _temFocus["select_cols"].ToString() ;
                _join = _temFocus["join_clauses"].ToString();
                _id = _temFocus["id"].ToString();
                isSelectFunction = true;
                ExMessageBox.Show(-3000, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            FrmSaveListColumns frmSmaveListColumns = new FrmSaveListColumns();
            frmSmaveListColumns.v_browse = _vbrowse;
            frmSmaveListColumns.select_cols = _select;
            frmSmaveListColumns.join_clauses = _join;
            if (GrdTemplate.ActiveRecord != null)
            {
                DataRecord temp = this.GrdTemplate.ActiveRecord as DataRecord;
                // The dialog is prefilled from the active row. mau is parsed as the combo-box
                // index, so it must be an integer within cboxLoai's items.
                frmSmaveListColumns.txtstt.Value = temp.Cells["stt"].Value;
                frmSmaveListColumns.txtName.Text = temp.Cells["ten_dstruong"].Value.ToString();
                frmSmaveListColumns.cboxLoai.SelectedIndex = int.Parse(temp.Cells["mau"].Value.ToString());
                frmSmaveListColumns.txtMa_mau.Text = temp.Cells["ma_mau"].Value.ToString();
            }
            // Load runs whether or not the dialog saved, replacing tbTruong and reselecting a row.
            if (frmSmaveListColumns.ShowDialog() == true) isSave = true;
            Load();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (GrdTemplate.ActiveRecord != null)
            {
                DataRowView _temDelFocus = (this.GrdTemplate.ActiveRecord as DataRecord).DataItem as DataRowView;
                // Counts every template for this procedure and language. Deletion is allowed only
                // while more than one exists, so at least one template always remains.
                SqlCommand cmdCheckDelete = new SqlCommand("select 1 from dynamicreport where [procedure] = @procedure AND lan = @lan ORDER BY stt");
                cmdCheckDelete.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                cmdCheckDelete.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
                DataTable _temCheckDelete = Sql.ExcuteReader(cmdCheckDelete).Tables[0];
                if (_temCheckDelete.Rows.Count > 1)
                {
                    if (ExMessageBox.Show(-3002, StartupBase.SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // The delete matches on ma_mau rather than id, so every template with that
                        // ma_mau for this procedure and language is removed.
                        SqlCommand cmdDeleteRow = new SqlCommand("DELETE dynamicreport WHERE [procedure] = @procedure AND ma_mau = @ma_mau AND LAN = @lan;");
                        cmdDeleteRow.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                        cmdDeleteRow.Parameters.Add("@ma_mau", SqlDbType.NVarChar).Value = _temDelFocus["ma_mau"].ToString();
                        cmdDeleteRow.Parameters.Add("@lan", SqlDbType.NVarChar).Value = StartupBase.M_LAN;
                        Sql.ExcuteNonQuery(cmdDeleteRow);
                        // Removes the row from the bound view directly, so the grid drops it
                        // without another query.
                        _temDelFocus.Delete();
                    }
                }
                else
                {
                    ExMessageBox.Show(-3006, StartupBase.SysObj, "Phải có ít nhất một mẫu, không xóa mẫu này!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
