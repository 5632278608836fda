/*
 * Grid Field subclass that adds nothing to its base behaviour.
 */
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class NotEmptyField : Field
    {
        public NotEmptyField()
            : base()
        {
        }
    }
}
