using System.Windows;

namespace ToolEditCommand
{
    /// <summary>
    /// Edits one browse string of the command (Vbrowse1/2 when kind is "V", Ebrowse1/2 when "E").
    /// MainView writes txtStrBrowse back only when isOk.
    /// </summary>
    public partial class FrmStrBrowse2 : Window
    {
        public bool isOk = false;

        public FrmStrBrowse2(string strBrowse, string M_Connect_String, string kind)
        {
            InitializeComponent();
            Title = kind + "browse";
            txtStrBrowse.Text = strBrowse;
            txtStrBrowse.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
