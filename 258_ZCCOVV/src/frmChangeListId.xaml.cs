using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LordeVik;

namespace ZCCOVV
{
    /// <summary>
    /// Project code change (F6), in the shape of the GL account dialog of 480_Gltk0 (SysObj, old
    /// code, parent, name) and with the project rules of the COVV family's frmChangeListId: the
    /// new code must differ, not be blank, and sit under the parent project (StartUp.CheckMavvMe)
    /// unless the user confirms a duplicate; ChangeListId renames it and the browse reloads the
    /// renamed record.
    /// </summary>
    public partial class frmChangeListId : Form
    {
        SysLib.SysObject SysObj;
        string OldValue;
        string Ma_vv_me;
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;

        public frmChangeListId(SysLib.SysObject SysObj, string OldValue, string ma_vv_me, string ten_vv)
        {
            this.SysObj = SysObj;
            this.OldValue = OldValue;
            this.Ma_vv_me = ma_vv_me;
            LorlaNor.SysFunc.LoadIcon(this);
            InitializeComponent();
            tbtenvvcu.Text = tbtenvvmoi.Text = ten_vv;
            txtma_vv_me.Text = ma_vv_me;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(3280, SysObj, "Mã mới không được trùng với mã cũ!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(3285, SysObj, "Chưa vào mã mới!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            SqlCommand check = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            check.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            check.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text.Trim();
            if (Convert.ToInt32(SysObj.ExcuteScalar(check)) > 0)
            {
                if (ExMessageBox.Show(3290, SysObj, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }
            }
            else if (!StartUp.CheckMavvMe(OldValue, txtNewValue.Text.Trim(), Ma_vv_me))
            {
                txtNewValue.Focus();
                return;
            }
            SqlCommand change = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
            change.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            change.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
            change.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text.Trim();
            SysObj.ExcuteNonQuery(change);
            this.DialogResult = true;
            if (oBrowse != null)
            {
                DataRow newDataRow = GetRecordChangeListId();
                if (newDataRow != null)
                    oBrowse.frmBrw.ReloadData(newDataRow);
            }
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The new code's maximum length is the width of the key column that dmdm names for the
        /// table.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNewValue.Focus();
            SqlCommand cmd = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            DataTable keys = SysObj.ExcuteReader(cmd).Tables[0];
            DataTable fields = ListFunc.GetSqlTableFieldList(SysObj, StartUp.sqlTableName);
            if (keys.Rows.Count > 0)
                txtNewValue.MaxLength = ListFunc.GetLengthColumn(fields, keys.Rows[0]["tablekey"].ToString().Trim());
        }

        /// <summary>
        /// The first row for the new code, or null when none comes back.
        /// </summary>
        DataRow GetRecordChangeListId()
        {
            SqlCommand cmd = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text.Trim();
            DataSet ds = SysObj.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
    }
}
