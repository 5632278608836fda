/*
 * Dialog that fills its text boxes from DbInfo when loaded and closes with a true result when the
 * grid's OK is pressed.
 */
using System.Windows;
using JalroTra;

namespace SmDldl
{
    public partial class FrmMain : Form
    {
        public FrmMain()
        {
            this.InitializeComponent(); 
            grdmain.ButtonType = 1;
        } 
          
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            var info = DbInfo.GetDbInfo(); 
            // Fewer than five values means the query stopped partway, so all boxes stay empty.
            if (info.Length < 5) return;
            txtDb.Text = info[0];
            txtSize.Text = info[1];
            txtTime.Text = info[2];
            // Index 4 holds the names and index 3 the count.
            txtUser.Text = info[4];
            txtArise.Text = info[3];
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        { 
            DialogResult = true;
        }
    }
}
