/*
 * Extends the data presenter's field sort description with a plain integer Position, kept
 * alongside the base field name, direction and group-by settings.
 */
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;

namespace JalroTra
{
    public class ExFieldSortDescription : FieldSortDescription
    {
        int ik;
        public int Position 
        {
            get { return ik; }
            set { ik = value; }
        }
        /// <summary>
        /// Position stays zero here until it is set.
        /// </summary>
        public ExFieldSortDescription()
            : base()
        {

        }
        public ExFieldSortDescription(string fieldname, ListSortDirection direction, bool isGroupBy, int position)
            : base(fieldname,direction,isGroupBy)
        {
            Position = position;
        }

    }
}
