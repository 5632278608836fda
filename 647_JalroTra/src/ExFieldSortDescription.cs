/*
 * Extends the Infragistics field sort description with an integer Position, set by the
 * four-argument constructor together with field name, direction and group-by flag.
 */
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;

namespace JalroTra
{
    public class ExFieldSortDescription : FieldSortDescription
    {
        public int Position { get; set; }
        public ExFieldSortDescription() : base(){}
        public ExFieldSortDescription(string fieldname, ListSortDirection direction, bool isGroupBy, int position) : base(fieldname, direction, isGroupBy)
        {
            Position = position;
        }
    }
}
