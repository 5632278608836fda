#pragma warning disable 1591

namespace App {
    public partial class MainWindow : System.Windows.Window {
    }
}
#pragma warning restore 1591
