/*
 * Shows the DataTable in Tb in a ListView, so the caller must set Tb before the window loads. On
 * load one GridView column is built for each table column, bound by its column name, and the rows
 * come from the table's DefaultView.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Database
{
    /// <summary>
    /// Interaction logic for FrmQuery.xaml
    /// </summary>
    public partial class FrmQuery : Window
    {
        public FrmQuery()
        {
            InitializeComponent();
        }

        DataTable _tb = new DataTable();

        public DataTable Tb
        {
            get { return _tb; }
            set { _tb = value; }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GridView gridView = new GridView();
            for (int i = 0; i < Tb.Columns.Count; i++)
            {
                GridViewColumn c1 = new GridViewColumn();
                // Each underscore is doubled, so ma_kh becomes ma__kh, the form WPF uses to show a
                // literal underscore in access-key text.
                c1.Header = Tb.Columns[i].ColumnName.Replace("_", "__");
                c1.DisplayMemberBinding = new Binding(Tb.Columns[i].ColumnName);
                gridView.Columns.Add(c1);
            }

            this.listviewname.View = gridView;
            this.listviewname.ItemsSource = _tb.DefaultView;
            

        }
    }
}
