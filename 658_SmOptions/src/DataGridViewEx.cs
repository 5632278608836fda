/*
 * An Infragistics XamDataGrid that loads a style dictionary from the assembly and adds RecordNo,
 * an integer property that moves the active record when it is set. The property-changed callback
 * and the CLR setter apply the same in-range check, so setting RecordNo from a binding or from
 * code selects the same record.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Infragistics.Windows.DataPresenter;

namespace SmOptions
{
    public class DataGridViewEx : Infragistics.Windows.DataPresenter.XamDataGrid
    {
        public DataGridViewEx()
        {
            // A relative pack-style URI into this assembly; the dictionary is merged into the
            // grid's own resources, so its styles apply to this grid.
            ResourceDictionary rDic = new ResourceDictionary();
            rDic.Source = new Uri("/SmOptions;component/DataGridViewExStyles.xaml", UriKind.RelativeOrAbsolute);

            this.Resources.MergedDictionaries.Add(rDic);

            ResourceDictionary rDicFieldProperties = new ResourceDictionary();
            rDicFieldProperties.Source = new Uri("/SmOptions;component/DataGridViewExStyles.xaml", UriKind.RelativeOrAbsolute);
            this.Resources.MergedDictionaries.Add(rDicFieldProperties);
        }

        /// <summary>
        /// The default of -1 means no record is selected. The callback ignores values outside
        /// 0..Records.Count-1 and leaves the active record as it is.
        /// </summary>
        public static readonly DependencyProperty RecordNoProperty = DependencyProperty.Register("RecordNo", typeof(int), typeof(DataGridViewEx), new PropertyMetadata(-1, OnRecordNoChanged));

        private static void OnRecordNoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridViewEx grid = (DataGridViewEx)d;
            int value = (int)e.NewValue;
            if (value >= 0 && value < grid.Records.Count)
            {
                if (grid.ActiveRecord != null && grid.ActiveRecord.Index == value) return;
                grid.ActiveRecord = grid.Records[value];
            }
        }

        public int RecordNo
        {
            get { return (int)GetValue(RecordNoProperty); }
            set
            {
                // Code that calls SetValue directly skips this setter; the change callback still
                // moves the active record in that case.
                if (value == this.RecordNo) return;
                SetValue(RecordNoProperty, value);
                if (value >= 0 && value < this.Records.Count)
                {
                    // After SetValue the callback has already made this record active in the usual
                    // case, and then this returns without assigning again.
                    if (this.ActiveRecord != null && this.ActiveRecord.Index == this.RecordNo) return;
                    this.ActiveRecord = this.Records[value];
                }
            }
        }        
    }
}
