using System.Windows.Controls;

namespace TNCNTN
{
    /// <summary>
    /// The one-character boxes of newForm (kieu thue, trang thai). The module's own class, which no part
    /// holds; written from its callers, which use only what TextBox has.
    /// </summary>
    public class CustomTextBox : TextBox
    {
    }
}
