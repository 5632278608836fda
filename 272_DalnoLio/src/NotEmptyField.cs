/*
 * Adds no behaviour to the Infragistics Field it derives from.
 */
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    public class NotEmptyField : Field
    {
        public NotEmptyField() : base()
        {
        }
    }
}
