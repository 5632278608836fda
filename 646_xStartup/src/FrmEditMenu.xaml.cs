/*
 * Edits one row of the FCSYS_Menu table in a dialog. The DataTable passed to the constructor is
 * bound to GridEditMenu once the window loads. Form_Loaded separately reads the stored row for
 * MainView.Menu_Id into menu_id_old, and both validation and saving depend on that row. OK
 * validates the ID, then writes dtCommandInfo's first row back through ListFunc unless ReadOnly is
 * set, and closes with DialogResult true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SmErrorLib;
using LordeVik;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Threading;
using SmDefine;
using Microsoft.VisualBasic;


namespace xStartup
{
    /// <summary>
    /// Interaction logic for FrmEditMenu.xaml
    /// </summary>
    public partial class FrmEditMenu : JalroTra.Form
    {

        /// <summary>
        /// Defaults to false; when true, btnOK_Click skips validation and saving but still closes
        /// with DialogResult true.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly",typeof(bool),typeof(FrmEditMenu),new UIPropertyMetadata(false));
        public bool ReadOnly 
        { 
            get
            {
                return (bool)GetValue(ReadOnlyProperty);
            }
            set
            {
                SetValue(ReadOnlyProperty,value);
            }
        }
        public DataTable dtCommandInfo = new DataTable();
        public FrmEditMenu()
        {
            InitializeComponent();
        }
        public FrmEditMenu(DataTable dt)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmEditMenu_Loaded);
            dtCommandInfo = dt;
        }

        private void FrmEditMenu_Loaded(object sender, RoutedEventArgs e)
        {
            GridEditMenu.DataContext = dtCommandInfo;

        }
        /// <summary>
        /// Holds the row as stored before editing, set in Form_Loaded; validateInput and
        /// btnOK_Click read it, so that handler must have run first.
        /// </summary>
        private DataRow menu_id_old;
        public bool validateInput()
        {
            string sPattern = "";

                // Case is ignored, so an ID starts with a letter, continues with letters, digits
                // or dots, and ends with a letter or digit: "C1.A" matches, "A." and "1A" fail,
                // and one character never matches.
                sPattern = "^[A-Z][0-9A-Z\\.]*[0-9A-Z]$";
            
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(sPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!r.IsMatch(txtMenuId.Text.Trim().ToString()))
            {
                System.Windows.MessageBoxResult result = MessageBox.Show("Định dạng ID chưa chính xác, ID phải bắt đầu với chữ cái. Vd: A, CustomerList,...","Startup", MessageBoxButton.OK, MessageBoxImage.Error);
                bool isFocus = txtMenuId.Focus();
                return false;
            }
            else if (!checkMenu_Id(txtMenuId.Text.Trim().ToString()) && menu_id_old["Menu_Id"].ToString() != txtMenuId.Text.Trim().ToString())
            {
                // Reached only when another row already uses the typed ID; keeping the row's
                // original ID passes even though checkMenu_Id finds that row.
                MessageBox.Show("ID này đã tồn tại, xin vui lòng kiểm tra lại","Startup", MessageBoxButton.OK, MessageBoxImage.Error);
                bool isFocus = txtMenuId.Focus();
                return false;
            }
            else
            return true;
        }

        /// <summary>
        /// Returns true when no FCSYS_Menu row has this Menu_id, meaning the ID is free, and false
        /// when it is taken.
        /// </summary>
        public bool checkMenu_Id(string menu_id)
        {
            DataTable dt = new DataTable();
            SqlCommand sql = new SqlCommand();
            sql.CommandType = CommandType.Text;
            sql.CommandText = "Select * from FCSYS_Menu where Menu_id = @Menu_id";
            sql.Parameters.AddWithValue("@Menu_id", menu_id);
            dt = Startup.loader.ExcuteReader(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return false;
            }
            else
            return true;
            
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = MainView.titleWindow;
            SqlCommand sql = new SqlCommand();//lướt mục menu cần sửa trên menu
            sql.CommandType = CommandType.Text;
            sql.CommandText = "Select * from FCSYS_Menu where Menu_id = @Menu_id";
            sql.Parameters.AddWithValue("@Menu_id", MainView.Menu_Id);
            // Rows[0] throws if no row matches MainView.Menu_Id, so the menu being edited must
            // already exist.
            menu_id_old = Startup.loader.ExcuteReader(sql).Tables[0].Rows[0];
        
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if(!this.ReadOnly)
            {
                if (!validateInput())
                {
                    return;
                }
                // Passes the pre-edit row together with the edited first row of dtCommandInfo,
                // using Menu_id as the key column.
                LordeVik.ListFunc.updateRowInDatabaseByKey("Select * from FCSYS_Menu", "Menu_id", menu_id_old, dtCommandInfo.Rows[0], Startup.loader);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Escape closes the window without setting DialogResult, unlike btnCancel_Click.
        /// </summary>
        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        
    }
}
