/*
 * Picker dialog where the user chooses a group through the txtNhVt lookup, with the title and the
 * shown name following StartupBase.M_LAN. IsNhan tells the caller whether OK was pressed.
 */
using DalnoLio;
using LorlaNor;
using System.Windows;

namespace Innhvt {
    /// <summary>
    /// Interaction logic for FrmPhanNhom.xaml
    /// </summary>
    public partial class FrmPhanNhom : FormList {
        /// <summary>
        /// Set true only by OK; Cancel sets it false.
        /// </summary>
        public bool IsNhan = false;
        public FrmPhanNhom() {
            InitializeComponent();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e) {
            txtNhVt.IsFocus = true;
            FormPhanNhom.Title = (StartupBase.M_LAN.Equals("V") ? "Phan " : "Subheading ") + StartUp.TableName;
        }

		#region Nút lệnh trên Form
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            IsNhan = true;
            this.Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e) {
            IsNhan = false;
            this.Close();
        }
        #endregion

        private void txtNhVt_LostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            // Uses "ten_nh" when the language is "V" and "ten_nh2" otherwise, or blank when
            // nothing matched.
            tblTen_nh.Text = txtNhVt.RowResult == null ? "" : txtNhVt.RowResult[DalnoLio.StartupBase.M_LAN.Equals("V") ? "ten_nh" : "ten_nh2"].ToString();
        }
    }
}
