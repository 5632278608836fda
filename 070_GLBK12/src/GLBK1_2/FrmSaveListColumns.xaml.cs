/*
 * Saves a named column layout into dynamicreport and links it to the current user in dmbcuser. The
 * caller fills v_browse, select_cols and join_clauses before the OK button is pressed. On OK, the
 * name is checked and then looked up with StartUp.DynamicProcedure. If it exists and the user
 * agrees to overwrite, one batch re-links the user and updates the row. If it is new, a row is
 * inserted with the next stt, its id is read back and the user is re-linked to it. The form closes
 * only after a save: answering No to the overwrite prompt leaves it open.
 */
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;

namespace GLBK1_2
{
    /// <summary>
    /// Interaction logic for FrmSaveListColumns.xaml
    /// </summary>
    public partial class FrmSaveListColumns : JalroTra.Form
    {
        /// <summary>
        /// Layout text supplied by the caller and written to the [browse] column; select_cols and
        /// join_clauses are stored the same way.
        /// </summary>
        public string v_browse;
        public string select_cols;
        public string join_clauses;
        
        
        public FrmSaveListColumns()
        {
            InitializeComponent();
            txtName.Focus();
            LorlaNor.SysFunc.LoadIcon(this);
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        

        #region Other Function

        /// <summary>
        /// Rejects an empty or whitespace-only name. It selects the text so the user can retype,
        /// and returns false so the OK handler stops before any database call.
        /// </summary>
        private bool Check()
        {
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                ExMessageBox.Show(95, StartupBase.SysObj, "Tên mẫu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtName.Focus();
                txtName.SelectAll();
                return false;
            }
            return true;
        }
        #endregion

        
        #region Event

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!Check()) return;
            // Whether this query finds a row decides between overwrite and insert; the name is
            // trimmed here and in every later statement, so the lookup matches what is stored.
            SqlCommand cmd = new SqlCommand("SELECT id FROM dynamicreport WHERE [procedure] = @procedure AND ten_dstruong = @ten_dstruong");
            cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
            cmd.Parameters.Add("@ten_dstruong", SqlDbType.NVarChar).Value = txtName.Text.Trim();
            DataTable dtAlbum = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            if (dtAlbum.Rows.Count > 0)
            {
                // No is the default button; choosing it returns without saving and without closing
                // the form.
                if (ExMessageBox.Show(95, StartupBase.SysObj, "Tên mẫu đã tồn tại, có lưu đè không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // One batch removes this user's link for the procedure, re-inserts it pointing
                    // at the existing id, then overwrites the layout fields, so the record keeps
                    // its id.
                    cmd = new SqlCommand("DELETE dmbcuser WHERE ma_file = @procedureUpdate AND user_name = @user_nameUpdate; INSERT INTO dmbcuser(ma_file,user_name,id) VALUES(@ma_file,@user_name,@id); UPDATE dynamicreport SET [browse] = @browse, select_cols = @select_cols, join_clauses = @join_clauses WHERE [procedure] = @procedure AND ten_dstruong = @ten_dstruong");
                    cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                    // The user name comes from the first row of UserInfo, so that table must hold
                    // at least one row.
                    cmd.Parameters.Add("@user_nameUpdate", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                    cmd.Parameters.Add("@ma_file", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                    cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                    cmd.Parameters.Add("@id", SqlDbType.Int ).Value = dtAlbum.Rows[0]["id"];
                    cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                    cmd.Parameters.Add("@browse", SqlDbType.NVarChar).Value = this.v_browse;
                    cmd.Parameters.Add("@select_cols", SqlDbType.NVarChar).Value = this.select_cols;
                    cmd.Parameters.Add("@join_clauses", SqlDbType.NVarChar).Value = this.join_clauses;
                    cmd.Parameters.Add("@ten_dstruong", SqlDbType.NVarChar).Value = txtName.Text.Trim();
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    this.Close();
                }
            }
            else
            {
                // MAX(ISNULL(stt,0)+1) gives the next order number, e.g. stt values 3 and NULL
                // give 4; with no rows MAX returns NULL, which arrives as DBNull, so nStt stays 1.
                var o = StartupBase.SysObj.ExcuteScalar(new SqlCommand("SELECT MAX(ISNULL(stt, 0) + 1) as stt FROM dynamicreport WHERE [procedure] = 'GLBK1_2.exe'"));
                int nStt = 1;
                if (o != null && o != DBNull.Value)
                    nStt = (int)o;
                
                cmd = new SqlCommand("INSERT INTO dynamicreport([procedure],[browse],select_cols,join_clauses,ten_dstruong,user_id,[default], stt) VALUES(@procedure,@browse,@select_cols,@join_clauses,@ten_dstruong,@user_id,@default, @Stt)");
                cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                cmd.Parameters.Add("@browse", SqlDbType.NVarChar).Value = this.v_browse;
                cmd.Parameters.Add("@select_cols", SqlDbType.NVarChar).Value = this.select_cols;
                cmd.Parameters.Add("@join_clauses", SqlDbType.NVarChar).Value = this.join_clauses;
                cmd.Parameters.Add("@ten_dstruong", SqlDbType.NVarChar).Value = txtName.Text.Trim();
                // Convert.ToInt16 throws if the user_id text is not a whole number within the
                // Int16 range.
                cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                cmd.Parameters.Add("@default", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = nStt;
                StartupBase.SysObj.ExcuteNonQuery(cmd);

                // The new id is read back by the same procedure and name pair, which matched no
                // row before the insert, because the INSERT does not return it.
                cmd = new SqlCommand("SELECT id FROM dynamicreport WHERE [procedure] = @procedure AND ten_dstruong = @ten_dstruong");
                cmd.Parameters.Add("@procedure", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                cmd.Parameters.Add("@ten_dstruong", SqlDbType.NVarChar).Value = txtName.Text.Trim();
                dtAlbum = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // If the read-back finds nothing, no dmbcuser link is written, yet the form still
                // closes below.
                if (dtAlbum.Rows.Count > 0)
                {
                    cmd = new SqlCommand("DELETE dmbcuser WHERE ma_file = @procedureUpdate AND user_name = @user_nameUpdate; INSERT INTO dmbcuser(ma_file,user_name,id) VALUES(@ma_file,@user_name,@id);");
                    cmd.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                    cmd.Parameters.Add("@user_nameUpdate", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                    cmd.Parameters.Add("@ma_file", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                    cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = dtAlbum.Rows[0]["id"];
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                }

                this.Close();
            }
        }
        #endregion	
    }
}
