/*
 * Lists a record's attached documents as underlined links inside the template's "pnl_viewer"
 * StackPanel. Load builds one TextBlock per entry of the '\r'-separated Doc_files, tagged with the
 * matching Doc_ids entry, and runs when the template is applied and whenever Doc_files changes. A
 * left click opens a link and a right click opens a shared menu to download or delete it. Each
 * action raises its event if a handler is attached. Otherwise it works on the stt_rec of the first
 * row of a DataView DataContext, through Doc and Dmdoc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Smdmdoc;

namespace JalroTra
{
    public class DocBox : Control
    {
        /// <summary>
        /// Defaults to true, so deletion stays off until a host sets it to false.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (DocBox), new PropertyMetadata(true));

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Has no change callback; set it before Doc_files, whose change is what triggers Load.
        /// </summary>
        public static readonly DependencyProperty Doc_idsProperty = DependencyProperty.Register("Doc_ids", typeof (string), typeof (DocBox), new PropertyMetadata(""));

        public string Doc_ids
        {
            get { return (string) GetValue(Doc_idsProperty); }
            set { SetValue(Doc_idsProperty, value); }
        }

        public static readonly DependencyProperty Doc_filesProperty = DependencyProperty.Register("Doc_files", typeof (string), typeof (DocBox), new FrameworkPropertyMetadata("", OnDoc_filesChanged));

        public string Doc_files
        {
            get { return (string) GetValue(Doc_filesProperty); }
            set { SetValue(Doc_filesProperty, value); }
        }


        /// <summary>
        /// When one of these events has a handler, the matching action raises it with the clicked
        /// TextBlock as sender and skips the built-in Doc behaviour.
        /// </summary>
        public event EventHandler OnShow;

        public event EventHandler OnDelete;

        public event EventHandler OnDownload;

        /// <summary>
        /// Set in OnApplyTemplate; while it is null, Load does nothing.
        /// </summary>
        private StackPanel pnl = null;
        /// <summary>
        /// One menu instance is shared by every link; its PlacementTarget tells which link it was
        /// opened on.
        /// </summary>
        readonly ContextMenu menu = new ContextMenu();

        public DocBox()
        {
            InitContextMenu();
        }

        private void InitContextMenu()
        {
            MenuItem mnuDownload = new MenuItem();
            mnuDownload.Header = StartupBase.IsVie ? "Tải tệp" : "Download";
            mnuDownload.Name = "mnuDownload";
            mnuDownload.Click += mnu_Click;
            MenuItem mnuDelete = new MenuItem();
            mnuDelete.Header = StartupBase.IsVie ? "Xoá tệp" : "Delete";
            mnuDelete.Name = "mnuDel";
            mnuDelete.Click += mnu_Click;
             var binding = new Binding("IsReadOnly") { Source = this, Converter = new BoolInverter()};
            mnuDelete.SetBinding(IsEnabledProperty, binding);
            menu.Items.Add(mnuDownload);
            menu.Items.Add(mnuDelete);
        }


        private void mnu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The link comes from the PlacementTarget set in OnPreviewMouseRightButtonDown.
            TextBlock txt = (menuItem?.Parent as ContextMenu)?.PlacementTarget as TextBlock;

            switch (menuItem?.Name)
            {
                case "mnuDownload":
                    mnu_OnDownload(txt);
                    break;
                case "mnuDel":
                    mnu_OnDelete(txt);
                    break;

            }
        }

        private void mnu_OnDownload(TextBlock txt)
        {
            if (txt == null || txt.Tag == null) return;
            if (OnDownload != null)
            {
                OnDownload(txt, new EventArgs());
                return;
            }
            DataView dv = DataContext as DataView;
            if (dv == null) return;
            if (!dv.Table.Columns.Contains("stt_rec")) return;
            DataRowView dr = dv[0];
            string stt_rec = dr["stt_rec"].ToString();
            Doc.SaveAs(stt_rec, Sys.Data.ToInt(txt.Tag));
        }

        private void mnu_OnDelete(TextBlock txt)
        {
            // Checked here as well as through the disabled menu item, so a read-only box cannot
            // delete.
            if (IsReadOnly) return;
            if (txt == null || txt.Tag == null) return;
            if (OnDelete != null)
            {
                OnDelete(txt, new EventArgs());
                return;
            }

            DataView dv = DataContext as DataView;
            if (dv == null) return;
            if (!dv.Table.Columns.Contains("stt_rec")) return;
            DataRowView dr = dv[0];
            string stt_rec = dr["stt_rec"].ToString();
            if (pnl == null) return;
            List<int> lbl_ids = new List<int>();
            List<string> lbl_files = new List<string>();
            // Rebuilds the document list from every link except the one being deleted, trimming
            // the ", " separator that Load appended.
            foreach (TextBlock item in pnl.Children)
            {
                if (item == null || item.Tag == null || string.IsNullOrEmpty(item.Text)) continue;
                if (txt == item) continue;
                lbl_ids.Add(Sys.Data.ToInt(item.Tag));
                lbl_files.Add(item.Text.Trim().Trim('\r').Trim(','));
            }
            // The remaining ids go to Dmdoc.Clean, and Doc then produces the new doc_ids and
            // doc_files values that are written back into the row.
            Dmdoc.Clean(stt_rec, lbl_ids.ToArray());
            Doc doc = new Doc(lbl_ids.ToArray(), lbl_files.ToArray());
            dr["doc_ids"] = doc.Doc_Ids;
            dr["doc_files"] = doc.Doc_FileNames;

        }

        private void mnu_OnShow(TextBlock txt)
        {
            if (txt == null || txt.Tag == null) return;
            if (OnShow != null)
            {
                OnShow(txt, new EventArgs());
                return;
            }
            DataView dv = DataContext as DataView;
            if (dv == null) return;
            if (!dv.Table.Columns.Contains("stt_rec")) return;
            DataRowView dr = dv[0];
            string stt_rec = dr["stt_rec"].ToString();
            Doc.Open(stt_rec, Sys.Data.ToInt(txt.Tag));
        }

        private static void OnDoc_filesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DocBox this1 = sender as DocBox;
            // Nothing is loaded at design time.
            if (DesignerProperties.GetIsInDesignMode(this1)) return;
            if (this1 == null) return;
            this1.Load();
        }

        void Load()
        {
            if (pnl == null) return;
            pnl.Children.Clear();
            string doc_ids = Doc_ids.Trim();
            string doc_files = Doc_files.Trim();
            if (string.IsNullOrEmpty(doc_files)) return;
            // Ids and files are parallel lists split on '\r' and paired by position; the shorter
            // list sets the count, so extra entries are dropped.
            string[] lbl_id = doc_ids.Split('\r');
            string[] lbl_text = doc_files.Split('\r');
            int count = lbl_text.Length;
            if (lbl_id.Length < count) count = lbl_id.Length;
            for (int i = 0; i < count; i++)
            {
                string text = lbl_text[i].Trim();
                // A blank file entry is skipped, but its id slot is still used, so later pairs
                // stay aligned.
                if (text == "") continue;
                TextBlock txt = new TextBlock()
                {
                    ContextMenu = menu,
                    Foreground = Brushes.Blue,
                    Margin = new Thickness(0, 0, 5, 0),
                    Cursor = Cursors.Hand,
                    TextDecorations = TextDecorations.Underline,
                    Text = text + ", ",
                    Tag = Sys.Data.TryToInt(lbl_id[i])
                };
                pnl.Children.Add(txt);
            }
            // The last link loses its trailing ", ": for Doc_ids "5\r7" and Doc_files
            // "a.pdf\rb.doc", the links read "a.pdf, " (tagged from "5") and "b.doc" (tagged from
            // "7").
            if (pnl.Children.Count <= 0) return;
            TextBlock first = pnl.Children[pnl.Children.Count - 1] as TextBlock;
            if (first != null)
            {
                string text = first.Text.Trim().Trim('\r').Trim(',');
                first.Text = text;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Any left release over a link opens it; a release on another element gives a null
            // TextBlock, which mnu_OnShow ignores.
            TextBlock txt = e.OriginalSource as TextBlock;
            mnu_OnShow(txt);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            TextBlock txt = e.OriginalSource as TextBlock;
            // Right clicks that are not on a link return without marking the event handled.
            if (txt == null || txt.ContextMenu == null) return;
            txt.ContextMenu.IsOpen = true;
            // The target is recorded so mnu_Click can find the link the command applies to.
            txt.ContextMenu.PlacementTarget = txt;
            e.Handled = true;
            base.OnPreviewMouseRightButtonDown(e);

           
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Load runs here too, because values set before the template was applied found no
            // panel.
            pnl = GetTemplateChild("pnl_viewer") as StackPanel;
            Load();
        }
    }
}
