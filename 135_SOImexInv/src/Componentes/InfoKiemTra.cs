/*
 * Code-behind for a grid panel bound to one DataRowView, handling download, show and delete events
 * from attachment text blocks whose Tag holds a document id. Deleting rewrites the row's doc_ids
 * and doc_files columns from the remaining siblings, so the two stay parallel lists.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using SeldaVia;
using DalnoLio;


namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for InfoKiemTra.xaml
    /// </summary>
    public partial class InfoKiemTra : GridLayout
    {
        FrmMain _owner = null;
        /// <summary>
        /// Resolved from the hosting window on first use and cached; stays null, and is retried,
        /// while the control is not yet in a window.
        /// </summary>
        new FrmMain Owner
        {
            get
            {
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);

                return _owner;
            }
        }

        DataRowView Data { get { DataRowView dr = DataContext as DataRowView; return dr; } }

        public InfoKiemTra()
        {
            InitializeComponent();
        }

        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void DocBox_OnDownload(object sender, EventArgs e)
        {
            TextBlock txt = sender as TextBlock;

            Hddr.SaveFile(Sys.Data.ToInt(txt.Tag));
        }

        private void DocBox_OnDelete(object sender, EventArgs e)
        {
            TextBlock txt = sender as TextBlock;

            System.Collections.Generic.List<int> intlist= new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<string> strlist =  new System.Collections.Generic.List<string>();
            StackPanel stack = txt.Parent as StackPanel;
            // Each child is cast to TextBlock, so the panel must hold only text blocks; the sender
            // is skipped, leaving the list as it stands after the deletion.
            foreach (TextBlock child in stack.Children)
            {
                if (child == null || child.Tag == null || string.IsNullOrEmpty(child.Text))
                    continue;

                if (txt == child)
                    continue;

                intlist.Add(Sys.Data.ToInt(child.Tag));
                strlist.Add(child.Text.Trim().Trim('\r').Trim(','));
            }
            // Ids and names are joined by carriage returns in matching order, e.g. tags 3, 5, 7
            // with 5 deleted give "3\r7".
            Data["doc_ids"] = String.Join("\r", intlist.ToArray());
            Data["doc_files"] = String.Join("\r", strlist.ToArray());
        }

        private void DocBox_OnShow(object sender, EventArgs e)
        {
            TextBlock txt = sender as TextBlock;

            Hddr.ShowFile(Sys.Data.ToInt(txt.Tag));
        }
    }
}
