/*
 * FieldSortDescription with an extra integer Position; the four-argument constructor passes field
 * name, direction and group-by flag to the base and stores the position.
 */
using System.ComponentModel;

#region Infragistics Namespaces
using Infragistics.Windows.DataPresenter;
#endregion

namespace DalnoLio
{
    public class ExFieldSortDescription : FieldSortDescription
    {
        public int Position { get; set; }

        public ExFieldSortDescription() { }

        public ExFieldSortDescription(string fieldname, System.ComponentModel.ListSortDirection direction, bool isGroupBy, int position)
            : base(fieldname, direction, isGroupBy)
        {
            this.Position = position;
        }
    }

}
