using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace Infragistics.Windows.Chart
{
    /// <summary>
    /// Collection object for <see cref="XamChart"/> series. The series are used to visualize data.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
        internal bool EnableRefresh
        {
            get
            {
                return this._enableRefresh;
            }
            set
            {
                this._enableRefresh = value;
            }
        }

        internal bool _enableRefresh = true;

        object _chartParent = null;
        internal object ChartParent
        {
            get
            {
                return this._chartParent;
            }
            set
            {
                this._chartParent = value;
            }
        }

        #region SeriesCollection - constructors
		/// <summary>
		/// Constructor for series collection.
		/// </summary>
		public SeriesCollection()
        {

        }
        #endregion


        #region OnCollectionChanged override
        /// <summary>
        /// Inserts a series into the collection and sets its chart parent.
        /// </summary>
        /// <param name="index">The zero-based index at which the series is inserted.</param>
        /// <param name="item">The series to insert.</param>
        protected override void InsertItem(int index, Series item)
        {
            // Set before the base call, which raises CollectionChanged, so the series already
            // points back to this collection when change handlers run.
            item.ChartParent = this;

            base.InsertItem(index, item);
        }
		/// <summary>
		/// Called when [collection changed].
		/// </summary>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets. Replaced items arrive here without passing
            // through InsertItem, so their parent is set here too; a series that already has a
            // parent keeps it.
            if (e.NewItems != null)
            {
                foreach (Series item in e.NewItems)
                {
                    if (item.ChartParent == null)
                    {
                        item.ChartParent = this;
                    }
                }
            }


            base.OnCollectionChanged(e);

            XamChart chart = XamChart.GetControl(this);
            // With no owning chart found, or with refreshing switched off, the change is not
            // pushed to the chart.
            if (chart != null && this.EnableRefresh)
            {
                // Flags the data as stale before the chart is asked to redraw.
                if (chart.DefaultChart != null)
                    chart.DefaultChart.UpdateDataSource = true;
                
                chart.RefreshProperty();
            }
        }
        #endregion
    }
}
