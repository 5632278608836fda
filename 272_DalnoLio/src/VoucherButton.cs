/*
 * A button carrying an integer ID, so one shared click handler can tell the buttons apart.
 */
using System.Windows.Controls;

namespace DalnoLio
{
    public class VoucherButton : Button
    {
        public int ID { get; set; }

    }
}
