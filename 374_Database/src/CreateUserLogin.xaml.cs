using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Database
{
    /// <summary>
    /// Interaction logic for CreateUserLogin.xaml
    /// </summary>
    public partial class CreateUserLogin : Window
    {
        public CreateUserLogin()
        {
            InitializeComponent();
            txtUseSetAddmin.CharacterCasing = CharacterCasing.Upper;
           
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cbbListData.Items.Clear();
            foreach (C_Data data in FrmMain.List_database)
            {
                cbbListData.Items.Add(data.Ten);
            }
        }
        private void btCreateUse_Click(object sender, RoutedEventArgs e)
        {
            if (txtUseSetAddmin.Text.Trim() == "" || txtUseSetAddmin.Text.Trim().Length <= 2)
            {
                MessageBox.Show("Chưa vào tên đăng nhập hoặc quá ngắn");
                return;
            }
            string strQr = string.Format(@"select * from userinfo where rtrim(ltrim(user_name)) = '{0}'",txtUseSetAddmin.Text.Trim().Replace("'", "''"));
            DataSet ds = C_Data.GetDataQuery(strQr, cbbListData.Text.Trim());
            if (ds.Tables[0].Rows.Count > 0)
            {
                MessageBox.Show("Tên đăng nhập này đã có");
                txtUseSetAddmin.Focus();
                return;
            }
            string strAdmin = @"IF EXISTS(SELECT 1 FROM userinfo WHERE user_name LIKE 'ABC'
	AND ISNULL(LTRIM(RTRIM(rights)),'') <> ''
	 AND ISNULL(LTRIM(RTRIM(r_add)),'') <> '')
BEGIN
		SELECT * FROM userinfo WHERE user_name LIKE 'ABC'
	
END
ELSE IF EXISTS(SELECT 1 FROM userinfo WHERE ISNULL(LTRIM(RTRIM(rights)),'') <> ''
	 AND ISNULL(LTRIM(RTRIM(r_add)),'') <> '')
BEGIN
	SELECT TOP(1) * FROM userinfo WHERE ISNULL(LTRIM(RTRIM(rights)),'') <> ''
	 AND ISNULL(LTRIM(RTRIM(r_add)),'') <> ''
END	";
            DataTable dt = C_Data.GetDataTable(strAdmin, cbbListData.Text.Trim());
            string str = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                str = string.Format(@"insert userinfo([user_name], [user_pre], [password],  comment, is_admin, admin_root, rights, r_del, r_edit, r_add, r_read, r_print) values('{0}', 'Pg FRD2','8C-51-28-5F-00-D7-9E-27-47-7A-06-59-3F-16-98-32', 'fsdalkjfds', 1, 0, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}')", 
                    txtUseSetAddmin.Text.Replace("'", "''"), dt.Rows[0]["rights"], dt.Rows[0]["r_del"], dt.Rows[0]["r_edit"], dt.Rows[0]["r_add"], dt.Rows[0]["r_read"], dt.Rows[0]["r_print"]);
            }
            else
                str = string.Format(@"insert userinfo([user_name], [user_pre], [password],  comment, is_admin, admin_root) values('{0}', 'Pg FRD2','8C-51-28-5F-00-D7-9E-27-47-7A-06-59-3F-16-98-32', 'fsdalkjfds', 1, 0)", txtUseSetAddmin.Text.Replace("'", "''"));
            if (!string.IsNullOrEmpty(txtUseSetAddmin.Text.Trim()))
            {
                string strDBversion = string.Format(@"SELECT value FROM sysvar WHERE name = '{0}'", "M_DATABASE_VERSION");
                DataTable dtDBversion = C_Data.GetDataTable(strDBversion, cbbListData.Text.Trim());
                if (dtDBversion.Rows.Count > 0)
                {
                    if (dtDBversion.Rows[0][0].ToString().Trim().Split('.')[1].Equals("08"))
                    {
                        string strTrangThai = " IF EXISTS (SELECT 1 FROM sys.[columns] c WHERE c.[object_id] = OBJECT_ID('userinfo') AND c.name = 'trang_thai')";
                        strTrangThai += " EXEC('UPDATE userinfo SET trang_thai = 1 WHERE [user_name] = ''" + txtUseSetAddmin.Text.Trim().Replace("'", "''''") + "''')";
                        
                        str = str + strTrangThai;
                    }
                }
            }
            C_Data.ThucThi(str, true, cbbListData.Text);
        }
        
    }
}
