/*
 * A WPF control whose template holds an open button, a hidden button, an autocomplete command box
 * and a display box, each located by a resource-string name. User actions are forwarded to the
 * ancestor MainWindow as either RunCommandLine or UpdateCommandState. Template parts are cached in
 * OnApplyTemplate, and the getters fall back to a visual-tree search while a field is still null.
 * IsSearchPending and LastSearchText record whether the display box text changed while it held
 * focus, and btnOpen_Click reads that record. Handlers are attached per connection id in
 * IStyleConnector.Connect.
 */
namespace Launcher
{
    public class CommandSearchBox : System.Windows.Controls.Control, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        const int CI_PARENT_BTNOPEN = 8148;
        const int CI_PARENT_BTNHIDDEN = 8163;
        const int CI_PARENT_TXTCOMMAND = 8182;
        const int CI_PARENT_TXTDISPLAYBOX = 8203;
        const int CI_PARENT_CALLAPP = 8230;
        const int CI_GRIDCOL_ITEM_CODE = 1861;

        private bool _contentLoaded;

        /// <summary>
        /// Set to false when the display box gains focus. Set to true when it loses focus with text
        /// that differs from LastSearchText.
        /// </summary>
        public bool IsSearchPending = false;
        public string LastSearchText = "";

        private System.Windows.Controls.Button _btnOpen1 = null;
        private System.Windows.Controls.Button _btnHidden1 = null;
        private JalroTra.AutoCompleteTextBox _txtCommand1 = null;
        private System.Windows.Controls.TextBox _txtDisplayBox1 = null;
        private MainWindow _Owner = null;

        public CommandSearchBox()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.Button btnOpen
        {
            get
            {
                // A null result is not cached, so the next access searches again.
                if (_btnOpen1 == null) _btnOpen1 = JalroTra.Form.FindChild<System.Windows.Controls.Button>(this, StringResources.GetString(CI_PARENT_BTNOPEN));
                return _btnOpen1;
            }
        }

        public System.Windows.Controls.Button btnHidden
        {
            get
            {
                if (_btnHidden1 == null) _btnHidden1 = JalroTra.Form.FindChild<System.Windows.Controls.Button>(this, StringResources.GetString(CI_PARENT_BTNHIDDEN));
                return _btnHidden1;
            }
        }

        public JalroTra.AutoCompleteTextBox txtCommand
        {
            get
            {
                if (_txtCommand1 == null) _txtCommand1 = JalroTra.Form.FindChild<JalroTra.AutoCompleteTextBox>(this, StringResources.GetString(CI_PARENT_TXTCOMMAND));
                return _txtCommand1;
            }
        }

        public System.Windows.Controls.TextBox txtDisplayBox
        {
            get
            {
                if (_txtDisplayBox1 == null) _txtDisplayBox1 = JalroTra.Form.FindChild<System.Windows.Controls.TextBox>(this, StringResources.GetString(CI_PARENT_TXTDISPLAYBOX));
                return _txtDisplayBox1;
            }
        }

        public MainWindow Owner
        {
            get
            {
                // Walks up the tree to the nearest MainWindow ancestor and caches it once found.
                if (_Owner == null) _Owner = JalroTra.Form.FindParent<MainWindow>(this);
                return _Owner;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Overwrites the cached parts with those of the current template. A name missing from
            // the template yields null, and the getter then searches instead. A part of the wrong
            // type throws InvalidCastException.
            _btnOpen1 = (System.Windows.Controls.Button)(Template.FindName(StringResources.GetString(CI_PARENT_BTNOPEN), this));
            _btnHidden1 = (System.Windows.Controls.Button)(Template.FindName(StringResources.GetString(CI_PARENT_BTNHIDDEN), this));
            _txtCommand1 = (JalroTra.AutoCompleteTextBox)(Template.FindName(StringResources.GetString(CI_PARENT_TXTCOMMAND), this));
            _txtDisplayBox1 = (System.Windows.Controls.TextBox)(Template.FindName(StringResources.GetString(CI_PARENT_TXTDISPLAYBOX), this));
        }

        private void txtCommand_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btnOpen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Example: the display box gets focus holding "abc", the user types "abd" and leaves.
            // Pending is now true, so RunCommandLine("abd") runs. If the text is unchanged, only
            // UpdateCommandState runs.
            if (IsSearchPending == true)
                Owner.RunCommandLine(txtDisplayBox.Text);
            else
                Owner.UpdateCommandState();
        }

        private void txtCommand_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Acts only when the command box sits inside a XamDataGrid that has an active
                // record. It copies one resource-named column of that row into the command box,
                // then refreshes the owner.
                Infragistics.Windows.DataPresenter.XamDataGrid xg = JalroTra.Form.FindParent<Infragistics.Windows.DataPresenter.XamDataGrid>(this.txtCommand);
                if (xg == null) return;
                if (xg.ActiveRecord == null) return;
                System.Data.DataRowView drv = (xg.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView;
                txtCommand.Text = drv[StringResources.GetString(CI_GRIDCOL_ITEM_CODE)].ToString();
                Owner.UpdateCommandState();
            }
        }

        private void txtDisplayBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The mirror runs on every key-up, Tab included, before the key is examined.
            txtCommand.Text = txtDisplayBox.Text;
            if (e.Key == System.Windows.Input.Key.Return)
                Owner.RunCommandLine(txtDisplayBox.Text);
            else
            {
                // Tab stops here, after mirroring, so it sets neither search flag.
                if (e.Key == System.Windows.Input.Key.Tab) return;

                if (txtCommand.Text.Length == 0) txtCommand.Text = "";
                // D0 through Z covers the digit and letter keys in the WPF Key enumeration, and
                // NumPad0 to NumPad9 is checked separately. Only these keys request a search.
                // Other keys, such as Backspace, skip IsSearchRequire but still reach IsSearchER.
                if (((int)e.Key >= (int)System.Windows.Input.Key.D0 && (int)e.Key <= (int)System.Windows.Input.Key.Z) || ((int)e.Key >= (int)System.Windows.Input.Key.NumPad0 && (int)e.Key <= (int)System.Windows.Input.Key.NumPad9))
                    txtCommand.IsSearchRequire(true);
                txtCommand.IsSearchER(true);
            }
        }

        protected override void OnPreviewLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            // Reacts only when the display box is the element losing focus. Moving into a
            // XamDataGrid keeps the search requirement, and moving anywhere else clears it.
            if (this.txtDisplayBox.Equals(e.OldFocus))
            {
                if (e.NewFocus is Infragistics.Windows.DataPresenter.XamDataGrid == false)
                    this.txtCommand.IsSearchRequire(false);

                IsSearchPending = LastSearchText != txtDisplayBox.Text;
            }
        }

        protected override void OnPreviewGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            if (this.txtDisplayBox.Equals(e.NewFocus))
            {
                // Selecting all lets the next typed text replace the old command.
                this.txtDisplayBox.SelectAll();
            }
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // A new ModifierKeys() is ModifierKeys.None, so Up or Down with Ctrl, Shift or Alt
            // held is ignored here.
            if (System.Windows.Input.Keyboard.Modifiers != new System.Windows.Input.ModifierKeys()) return;

            switch (e.Key)
            {
                #region Up, Down

                case System.Windows.Input.Key.Up:
                case System.Windows.Input.Key.Down:
                    Infragistics.Windows.DataPresenter.XamDataGrid xg = JalroTra.Form.FindParent<Infragistics.Windows.DataPresenter.XamDataGrid>(this.txtCommand);

                    if (xg == null)
                        break;

                    // Activates the first row so focus lands on a record. An empty grid keeps a
                    // null active record.
                    if (xg.ActiveRecord == null)
                    {
                        if (xg.Records.Count > 0)
                            xg.ActiveRecord = xg.Records[0];
                    }

                    // Focus is deferred to Background priority so it runs after the current key
                    // event finishes processing.
                    this.Dispatcher.BeginInvoke((System.Action)delegate
                    {
                        bool b = xg.Focus();
                    }, System.Windows.Threading.DispatcherPriority.Background);

                    break;

                #endregion Up, Down
            }
        }

        private void txtCommand_btnSearchChonaClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Owner.UpdateCommandState();
        }

        private void txtCommand_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Owner.UpdateCommandState();
        }

        private void txtDisplayBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            IsSearchPending = false;
            LastSearchText = txtDisplayBox.Text;
        }

        private void txtDisplayBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The _contentLoaded guard turns repeat calls into no-ops. The component loads from a
        /// relative URI taken from the resources.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;

            System.Uri resourceLocater = new System.Uri(StringResources.GetString(CI_PARENT_CALLAPP), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Only marks content as loaded. The parts live in a template, so their handlers arrive
            // through IStyleConnector.Connect instead.
            _contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            // Id 1 is the open button, 2 the command box and 3 the display box. Any other id is
            // ignored.
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.Button)(target)).Click +=
                        new System.Windows.RoutedEventHandler(this.btnOpen_Click);

                    break;

                case 2:
                    ((JalroTra.AutoCompleteTextBox)(target)).btnSearchChonaClick +=
                        new JalroTra.AutoCompleteTextBox.Button_Click(this.txtCommand_btnSearchChonaClick);

                    ((JalroTra.AutoCompleteTextBox)(target)).DoubleClick +=
                        new JalroTra.AutoCompleteTextBox.GridSearchMouseDoubleClick(this.txtCommand_DoubleClick);

                    ((JalroTra.AutoCompleteTextBox)(target)).GotFocus +=
                        new System.Windows.RoutedEventHandler(this.txtCommand_GotFocus);

                    ((JalroTra.AutoCompleteTextBox)(target)).PreviewKeyUp +=
                        new System.Windows.Input.KeyEventHandler(this.txtCommand_PreviewKeyUp);

                    break;

                case 3:
                    ((System.Windows.Controls.TextBox)(target)).GotFocus +=
                        new System.Windows.RoutedEventHandler(this.txtDisplayBox_GotFocus);

                    ((System.Windows.Controls.TextBox)(target)).TextChanged +=
                        new System.Windows.Controls.TextChangedEventHandler(this.txtDisplayBox_TextChanged);

                    ((System.Windows.Controls.TextBox)(target)).PreviewKeyUp +=
                        new System.Windows.Input.KeyEventHandler(this.txtDisplayBox_PreviewKeyUp);

                    break;
            }
        }
    }
}
