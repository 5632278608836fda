/*
 * Derives from the Infragistics XamMaskedEditor and adds nothing, so it behaves exactly as that
 * editor does under its own type name.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;

namespace JalroTra
{
    public class OptionTextBox : Infragistics.Windows.Editors.XamMaskedEditor
    {
        public OptionTextBox()
            : base()
        {

        }
    }
}
