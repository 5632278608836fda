/*
 * A DataPresenter Field subclass that adds no members or behavior.
 */
using Infragistics.Windows.DataPresenter;
namespace JalroTra
{
    public class NotEmptyField : Field
    {
        public NotEmptyField()
        {
            
        }
    }
}
