using Infragistics.Windows.Editors;

namespace GlqtttnTT156
{
    /// <summary>
    /// The numeric editor of the amount cells: StartUp styles it in the browse and writes back
    /// only edits that end in it. Adds nothing to XamNumericEditor; it exists as its own type.
    /// </summary>
    public class NumBox : XamNumericEditor
    {
        public NumBox()
        {
        }
    }
}
