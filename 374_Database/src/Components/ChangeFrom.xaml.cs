using System.Windows.Controls;

namespace Database.Components
{
    /// <summary>
    /// The fields of the password change (see ChangeFrom.xaml). setting holds the saved login, read
    /// from ChangePassLogin.txt when the control is made; ChangePass falls back to it for an empty
    /// box and saves the new password into it.
    /// </summary>
    public partial class ChangeFrom : UserControl
    {
        public Setting setting = new Setting();

        public ChangeFrom()
        {
            InitializeComponent();
            setting.Load();
        }
    }
}
