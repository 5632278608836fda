using System.Windows.Controls;

namespace DalnoLio
{
    /// <summary>
    /// The box a grid style puts in a record selector to hold the record's check box
    /// (CheckBoxDataGridSelector finds its grid through it).
    /// </summary>
    public class BarBox : ContentControl
    {
    }
}
