/*
 * XamNumericEditor subclass that adds no behaviour of its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Infragistics.Windows.Editors;

namespace GlqtttnTT80
{
    public class NumBox : XamNumericEditor
    {
        public NumBox()
        {
        }
    }
}
