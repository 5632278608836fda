using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DalnoLio
{
    /// <summary>
    /// The v4 attached-documents box (after JalroTra.DocBox, 619_Smdmdoc): each Doc_files entry is
    /// shown as an underlined link paired with its Doc_ids entry (both CR-separated). Left click
    /// raises OnShow, the context menu OnDownload and OnDelete (Delete only when not IsReadOnly);
    /// the sender is the link TextBlock, whose Tag is the document id. The owner does the work.
    /// </summary>
    public class DocBox : ContentControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DocBox), new PropertyMetadata(true));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty Doc_idsProperty = DependencyProperty.Register("Doc_ids", typeof(string), typeof(DocBox), new FrameworkPropertyMetadata("", OnDocChanged));

        public string Doc_ids
        {
            get { return (string)GetValue(Doc_idsProperty); }
            set { SetValue(Doc_idsProperty, value); }
        }

        public static readonly DependencyProperty Doc_filesProperty = DependencyProperty.Register("Doc_files", typeof(string), typeof(DocBox), new FrameworkPropertyMetadata("", OnDocChanged));

        public string Doc_files
        {
            get { return (string)GetValue(Doc_filesProperty); }
            set { SetValue(Doc_filesProperty, value); }
        }

        public event EventHandler OnShow;

        public event EventHandler OnDelete;

        public event EventHandler OnDownload;

        // A StackPanel: the owner's OnDelete reads the remaining links from the link's parent StackPanel.
        private readonly StackPanel pnl = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly ContextMenu menu = new ContextMenu();

        public DocBox()
        {
            Content = pnl;
            MenuItem mnuDownload = new MenuItem { Header = StartupBase.IsVie ? "Tải tệp" : "Download", Name = "mnuDownload" };
            mnuDownload.Click += mnu_Click;
            MenuItem mnuDelete = new MenuItem { Header = StartupBase.IsVie ? "Xoá tệp" : "Delete", Name = "mnuDel" };
            mnuDelete.Click += mnu_Click;
            mnuDelete.SetBinding(IsEnabledProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolInverter() });
            menu.Items.Add(mnuDownload);
            menu.Items.Add(mnuDelete);
        }

        private void mnu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            TextBlock txt = (menuItem?.Parent as ContextMenu)?.PlacementTarget as TextBlock;
            if (txt == null || txt.Tag == null) return;
            if (menuItem.Name == "mnuDownload")
            {
                if (OnDownload != null) OnDownload(txt, EventArgs.Empty);
            }
            else if (menuItem.Name == "mnuDel" && !IsReadOnly)
            {
                if (OnDelete != null) OnDelete(txt, EventArgs.Empty);
            }
        }

        private static void OnDocChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DocBox box = sender as DocBox;
            if (box == null || DesignerProperties.GetIsInDesignMode(box)) return;
            box.Load();
        }

        private void Load()
        {
            pnl.Children.Clear();
            string doc_files = (Doc_files ?? "").Trim();
            if (doc_files == "") return;
            string[] lbl_id = (Doc_ids ?? "").Trim().Split('\r');
            string[] lbl_text = doc_files.Split('\r');
            int count = Math.Min(lbl_id.Length, lbl_text.Length);
            for (int i = 0; i < count; i++)
            {
                string text = lbl_text[i].Trim();
                if (text == "") continue;
                pnl.Children.Add(new TextBlock
                {
                    ContextMenu = menu,
                    Foreground = Brushes.Blue,
                    Margin = new Thickness(0, 0, 5, 0),
                    Cursor = Cursors.Hand,
                    TextDecorations = TextDecorations.Underline,
                    Text = text + ", ",
                    Tag = Sys.Data.TryToInt(lbl_id[i])
                });
            }
            // The last link loses its trailing ", " so the row reads "a, b".
            TextBlock last = pnl.Children.Count > 0 ? pnl.Children[pnl.Children.Count - 1] as TextBlock : null;
            if (last != null) last.Text = last.Text.Trim().Trim('\r').Trim(',');
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            TextBlock txt = e.OriginalSource as TextBlock;
            if (txt == null || txt.Tag == null || !pnl.Children.Contains(txt)) return;
            if (OnShow != null) OnShow(txt, EventArgs.Empty);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            TextBlock txt = e.OriginalSource as TextBlock;
            if (txt == null || txt.ContextMenu == null) return;
            txt.ContextMenu.PlacementTarget = txt;
            txt.ContextMenu.IsOpen = true;
            e.Handled = true;
            base.OnPreviewMouseRightButtonDown(e);
        }
    }
}
