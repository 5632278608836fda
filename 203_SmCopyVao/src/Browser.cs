using System.Collections;
using System.Data;
using Infragistics.Windows.DataPresenter;

namespace SmCopyVao
{
    using JalroTra;

    public class Browser : Form
    {
        private BasicGridView _dataView = new BasicGridView();

        public Browser()
        {
            DataView.FieldSettings.AllowRecordFiltering = true;
            DataView.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;
            DataView.FieldLayoutSettings.HighlightAlternateRecords = true;
            base.Content = DataView;
            base.WindowState = System.Windows.WindowState.Maximized;
            base.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            base.EscToClose = true;
        }

        public BasicGridView DataView
        {
            get { return _dataView; }
        }

        /// <summary>
        /// Null lets the grid's own default decide whether new records can be added.
        /// </summary>
        public bool? AllowAddNew
        {
            get { return this.DataView.FieldLayoutSettings.AllowAddNew; }
            set { this.DataView.FieldLayoutSettings.AllowAddNew = value; }
        }

        public static void Browse(IEnumerable data)
        {
            Browse(data, "Browser");
        }

        public static void Browse(IEnumerable data, string title)
        {
            // An empty field spec makes the grid generate columns from the data.
            Browse(data, title, "");
        }

        /// <summary>
        /// 更改显示顺序及长度，用;分割
        ///   Browser.Browse(data, title, "Service:70;CarMake:100;CarModel:100;ID");
        /// </summary>
        /// <param name="data"></param>
        /// <param name="title"></param>
        /// <param name="fields"></param>
        public static void Browse(IEnumerable data, string title, string fields)
        {
            var br = new Browser();
            br.DataView.DataSource = data;
            br.Title = title;
            // Each entry is "Name" or "Name:width", and columns appear in the order listed.
            if (fields.Length > 0)
            {
                br.DataView.FieldLayoutSettings.AutoGenerateFields = false;
                // Index 0 must exist before any field is added below.
                if (br.DataView.FieldLayouts.Count == 0) br.DataView.FieldLayouts.Add(new FieldLayout());
                foreach (string s in fields.Split(';'))
                {
                    // "Service:70" gives name Service and width 70, while "ID" has no width and
                    // keeps the default.
                    string[] li = s.Split(':');
                    var f = new Field(li[0]);
                    if (li.Length > 1)
                    {
                        double w;
                        // A width that does not parse is ignored and the column keeps its default
                        // width.
                        if (double.TryParse(li[1], out w))
                            f.Width = new FieldLength(w);
                    }
                    br.DataView.FieldLayouts[0].Fields.Add(f);
                }
            }

            br.ShowDialog();
        }
    }
}
