using System.Windows;

namespace ZCCOVVCD3 {
  /// <summary>
  /// Interaction logic for frmF10.xaml
  /// </summary>
  public partial class FrmF10 : SmReport4.FormFilter {

    /// <summary>
    /// Khởi tạo dialog
    /// </summary>
    public FrmF10() {
      InitializeComponent();

      // Lấy giá trị đề nghị
      txtSortBy.Text = StartUp.SortBy;
    }
    bool isOK = false;

    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
      isOK = true;
      // Saved only on OK, so cancelling keeps the previous sort setting.
      StartUp.SortBy = txtSortBy.Text.Trim();
      Close();
    }

    /// <summary>
    /// Hides the inherited ShowDialog; returns true only after OK, since any other close leaves
    /// isOK false.
    /// </summary>
    new public bool ShowDialog() {
      base.ShowDialog();
      return isOK;
    }

    private void FormFilter_Loaded(object sender, RoutedEventArgs e) {
      txtSortBy.Focus();
    }
  }
}
