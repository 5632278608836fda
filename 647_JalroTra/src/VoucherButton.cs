/*
 * A WPF button carrying an integer ID that shared click handlers switch on.
 */
namespace JalroTra
{
    public class VoucherButton : System.Windows.Controls.Button
    {
        public int ID { get; set; }
    }
}
