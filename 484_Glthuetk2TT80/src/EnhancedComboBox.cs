/*
 * Turns a WPF ComboBox into an editable, type-to-filter list over a DataTable, optionally narrowed
 * to rows whose parent column equals a stored value. SetDataSource keeps a private copy of the
 * table, and FilterByParent records the parent value and selects its first child. After that,
 * keystrokes in the template's text box drive FilterItems, which combines the typed keyword with
 * the stored parent. A flag raised by key presses and cleared by selection changes stops text
 * written by a selection from starting another filter.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace Glthuetk2TT80
{
    public partial class EnhancedComboBox : ComboBox
    {
        /// <summary>
        /// Private copy whose DefaultView is the one view reassigned by FilterByParent and by the
        /// empty and accented keyword filters.
        /// </summary>
        private DataTable _originalDataSource;
        private string _displayMemberPath;
        private TextBox _editableTextBox;
        private string ma_cha;
        private string _parentColumnName = "ma_cha";
        /// <summary>
        /// Set true by any key press in the text box and false by any selection change; it starts
        /// true so typing before the first selection filters.
        /// </summary>
        private bool _isFiltering = true;

        public EnhancedComboBox()
        {
            InitializeComponent();
            this.IsEditable = true;
            this.IsTextSearchEnabled = false;
            this.Loaded += EnhancedComboBox_Loaded;
            this.SelectionChanged += EnhancedComboBox_SelectionChanged;
        }

        private void EnhancedComboBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _editableTextBox = GetTextBox();
            if (null != _editableTextBox)
            {
                // Unsubscribing first leaves one handler of each kind even though Loaded fires
                // again whenever the control re-enters the visual tree.
                _editableTextBox.TextChanged -= EditableTextBox_TextChanged;
                _editableTextBox.TextChanged += EditableTextBox_TextChanged;
                _editableTextBox.PreviewKeyDown -= EditableTextBox_PreviewKeyDown;
                _editableTextBox.PreviewKeyDown += EditableTextBox_PreviewKeyDown;
            }
            this.IsTextSearchEnabled = false;
        }

        private TextBox GetTextBox()
        {
            return this.Template?.FindName("PART_EditableTextBox", this) as TextBox;
        }

        public void SetDataSource(DataTable dataTable, string displayMemberPath)
        {
            // Copying keeps every filter set here off the caller's table and its DefaultView; a
            // null table makes the filter methods return early, but the old ItemsSource stays.
            if (null != dataTable) _originalDataSource = dataTable.Copy();
            else _originalDataSource = null;
            _displayMemberPath = displayMemberPath;
            if (null != _originalDataSource)
            {
                this.ItemsSource = _originalDataSource.DefaultView;
                this.DisplayMemberPath = _displayMemberPath;
            }
        }

        public void FilterByParent(string parentValue, string parentColumnName)
        {
            // Stored before the null check, so a later SetDataSource call still has the
            // typed-keyword filters use this parent.
            ma_cha = parentValue;
            _parentColumnName = parentColumnName;
            if (_originalDataSource == null) return;
            DataView filteredView = _originalDataSource.DefaultView;
            // Single quotes are doubled for the filter expression, e.g. O'Ha becomes 'O''Ha';
            // parentValue must not be null.
            filteredView.RowFilter = $"{parentColumnName} = '{parentValue.Replace("'", "''")}'";

            this.ItemsSource = filteredView;

            if (filteredView.Count > 0)
            {
                // Setting SelectedItem before Text lets SelectionChanged clear _isFiltering when
                // the selection changes, so the text written next does not start another filter.
                this.SelectedItem = filteredView[0];

                var row = filteredView[0];
                if (row[_displayMemberPath] != null)
                    Text = row[_displayMemberPath].ToString();
                else
                    Text = "";
            }
            else
            {
                this.SelectedItem = null;
                Text = string.Empty;
            }
        }

        private void EditableTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_isFiltering)
            {
                string text = _editableTextBox?.Text ?? "";
                FilterItems(text);

                if (_editableTextBox != null)
                {
                    // The caret goes to the end with nothing selected, so the next keystroke
                    // appends instead of replacing text.
                    _editableTextBox.SelectionStart = _editableTextBox.Text.Length;
                    _editableTextBox.SelectionLength = 0;
                }
            }
        }

        private void FilterItems(string keyword)
        {
            if (null == _originalDataSource) return;

            var lowerKeyword = keyword.Trim().ToLower();

            DataView view = _originalDataSource.DefaultView;

            if (string.IsNullOrEmpty(lowerKeyword))
            {
                // An empty keyword restores only the parent condition, or no filter at all, on the
                // shared view.
                view.RowFilter = string.IsNullOrEmpty(ma_cha) ? "" : $"{_parentColumnName} = '{ma_cha}'";
                this.ItemsSource = view;
                IsDropDownOpen = false;
                IsDropDownOpen = true;
                this.SelectedItem = null;
            }
            else if (HasDiacritics(lowerKeyword))
            {
                // Accented keywords use a DataView LIKE filter on the untrimmed keyword with
                // quotes doubled, e.g. Hà with display path ten gives ten LIKE '%Hà%'.
                var filterString = _displayMemberPath + " LIKE '%" + keyword.Replace("'", "''") + "%'";
                if (!string.IsNullOrEmpty(ma_cha))
                    filterString += " AND " + _parentColumnName + " = '" + ma_cha.Replace("'", "''") + "'";
                view.RowFilter = filterString;
                this.ItemsSource = view;
                this.SelectedItem = null;
                IsDropDownOpen = false;
                IsDropDownOpen = view.Count > 0;
            }
            else
            {
                // Unaccented keywords match when found in the lower-cased display text with or
                // without its accents, so ha noi matches Hà Nội; the display column must hold
                // strings.
                var rows = _originalDataSource.AsEnumerable()
                    .Where((row) => {
                        string display = row.Field<string>(_displayMemberPath) ?? "";
                        string lowerDisplay = display.ToLower();
                        string normalizedDisplay = RemoveDiacritics(lowerDisplay);

                        bool matchesKeyword = normalizedDisplay.Contains(lowerKeyword) || lowerDisplay.Contains(lowerKeyword);
                        if (!matchesKeyword) return false;

                        if (!string.IsNullOrEmpty(ma_cha))
                        {
                            string rowMaCha = null;
                            // If the table has no parent column, rowMaCha stays null, so no row
                            // passes while a parent is set.
                            if (row.Table.Columns.Contains(_parentColumnName))
                            {
                                var val = row[_parentColumnName];
                                if (val != null)
                                    rowMaCha = val.ToString();
                            }
                            if (rowMaCha != ma_cha)
                                return false;
                        }
                        return true;
                    });

                // Matches are copied into a structure-only clone, so this branch leaves the shared
                // view's RowFilter unchanged.
                var filteredTable = _originalDataSource.Clone();
                foreach (var row in rows)
                    filteredTable.ImportRow(row);

                this.ItemsSource = filteredTable.DefaultView;
                this.SelectedItem = null;
                IsDropDownOpen = filteredTable.Rows.Count > 0;
            }
        }

        private bool HasDiacritics(string text)
        {
            // True when stripping marks changes the text; letters without a decomposition, such as
            // đ, count as unaccented.
            return RemoveDiacritics(text) != text;
        }

        private static string RemoveDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // FormD splits accented letters into base letters plus combining marks, the
            // non-spacing marks are dropped, and FormC recomposes the rest, e.g. Nội becomes Noi.
            var normalized = text.Normalize(NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder();
            foreach (var c in normalized)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        private void EditableTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            _isFiltering = true;
        }

        private void EnhancedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _isFiltering = false;
        }
    }
}
