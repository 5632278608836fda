/*
 * An editable combo box that narrows a private copy of a DataTable to the rows whose display text
 * contains what the user types. It can also keep only rows whose parent column equals a stored
 * parent value. SetDataSource must run first, because until then the filtering calls return
 * without effect. A flag is set on key press and cleared on selection change, so only typed text,
 * and not text written in by a selection, refilters the list.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GLTHUETK5TT80
{
    public partial class EnhancedComboBox : ComboBox
    {
        /// <summary>
        /// Copy made by SetDataSource. Every filter works on this copy or its DefaultView, so the
        /// caller's own table and view are left unfiltered.
        /// </summary>
        private DataTable _originalDataSource;
        /// <summary>
        /// Set to true after a key press and to false after any selection change. TextChanged
        /// filters only while it is true.
        /// </summary>
        private bool _isFiltering = true;
        private string _displayMemberPath;
        private TextBox _editableTextBox;
        /// <summary>
        /// Parent value from the last FilterByParent call. When it is null or empty, typing applies
        /// no parent restriction.
        /// </summary>
        private string ma_cha;
        private string _parentColumnName = "ma_cha";

        public EnhancedComboBox()
        {
            InitializeComponent();
            this.IsEditable = true;

            // Built-in text search would pick items while the user types, which would work against
            // the custom filtering.
            this.IsTextSearchEnabled = false;

            this.Loaded += EnhancedComboBox_Loaded;
            this.SelectionChanged += EnhancedComboBox_SelectionChanged;

        }
 
        private void EnhancedComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            _editableTextBox = GetTextBox();
            if (_editableTextBox != null)
            {
                // Detaching before attaching keeps a single subscription if Loaded fires more than
                // once.
                _editableTextBox.TextChanged -= EditableTextBox_TextChanged;
                _editableTextBox.TextChanged += EditableTextBox_TextChanged;

                _editableTextBox.PreviewKeyDown -= EditableTextBox_PreviewKeyDown;
                _editableTextBox.PreviewKeyDown += EditableTextBox_PreviewKeyDown;
            }

            this.IsTextSearchEnabled = false;
        }

        private TextBox GetTextBox()
        {
            // Returns null before the template is applied, and then no handlers are attached.
            return this.Template?.FindName("PART_EditableTextBox", this) as TextBox;
        }

        public void SetDataSource(DataTable dataTable, string displayMemberPath)
        {
            _originalDataSource = dataTable?.Copy();
            _displayMemberPath = displayMemberPath;

            if (_originalDataSource != null)
            {
                this.ItemsSource = _originalDataSource.DefaultView;
                this.DisplayMemberPath = _displayMemberPath;
            }
        }
        public void FilterByParent(string parentValue, string parentColumnName)
        {
            ma_cha = parentValue;
            _parentColumnName = parentColumnName;

            if (_originalDataSource == null) return;

            DataView dv = _originalDataSource.DefaultView;
            // Single quotes are doubled so the value stays a valid RowFilter literal, e.g. a'b
            // becomes 'a''b'. An empty value keeps only rows whose parent column is empty.
            dv.RowFilter = parentColumnName + " = '" + parentValue.Replace("'", "''") + "'";
            this.ItemsSource = dv;

            if (dv.Count > 0)
            {
                // The first matching row is selected and its display text fills the box. An empty
                // result clears both.
                this.SelectedItem = dv[0];
                this.Text = dv[0][_displayMemberPath]?.ToString();
            }
            else
            {
                this.SelectedItem = null;
                this.Text = string.Empty;
            }
        }

        private void EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isFiltering) return;

            string keyword = _editableTextBox?.Text ?? "";
            FilterItems(keyword);

            if (_editableTextBox != null)
            {
                // Puts the caret at the end with nothing selected, so the next keystroke appends
                // instead of replacing text after the list is rebound.
                _editableTextBox.SelectionStart = _editableTextBox.Text.Length;
                _editableTextBox.SelectionLength = 0;
            }
        }

        private void FilterItems(string keyword)
        {
            if (_originalDataSource == null) return;

            // Matching uses the trimmed, lowercased keyword, so input made only of spaces counts
            // as empty.
            string lowerKeyword =keyword.Trim().ToLower();
            DataView dv = _originalDataSource.DefaultView;

            if (string.IsNullOrEmpty(lowerKeyword))
            {
                // An empty keyword brings back the full list, or only the current parent's rows,
                // and reopens the dropdown so the list is shown.
                dv.RowFilter = string.IsNullOrEmpty(ma_cha) ? "" : _parentColumnName + " = '" + ma_cha.Replace("'", "''") + "'";
                this.ItemsSource = dv;
                this.IsDropDownOpen = false;
                this.IsDropDownOpen = true;
                this.SelectedItem =null;
            }
            else
            {
                // ✅ NẾU DỮ LIỆU BỊ MÃ HÓA THÌ DÙNG LIKE '%keyword%' TRỰC TIẾP
                if (IsEncoded(lowerKeyword))
                {
                    // A keyword with accents is matched with RowFilter LIKE on the text as typed,
                    // untrimmed and not lowercased.
                    string filter = _displayMemberPath + " LIKE '%" + keyword.Replace("'", "''") + "%'";

                    if (!string.IsNullOrEmpty(ma_cha))
                        filter += " AND " + _parentColumnName + " = '" + ma_cha.Replace("'", "''") + "'";

                    dv.RowFilter = filter;
                    this.ItemsSource = dv;

                    // 🔥 ĐƯA DROPDOWN LÊN TRÊN CÙNG ĐÚNG THỜI ĐIỂM:
                    this.SelectedItem = null;
                    this.IsDropDownOpen = false;
                    // The dropdown stays closed when nothing matches.
                    this.IsDropDownOpen = dv.Count > 0;
                }
                else
                {
                    // A keyword without accents matches a row's lowercased text either with or
                    // without its accents, e.g. 'ha' matches 'Hà' because RemoveDiacritics turns
                    // 'hà' into 'ha'.
                    var filtered = _originalDataSource.AsEnumerable().Where(row =>
                    {
                        string val = row.Field<string>(_displayMemberPath) ?? "";
                        string itemNorm = val.ToLower();
                        string itemNormNoAccent = RemoveDiacritics(itemNorm);
                        bool textMatch = itemNormNoAccent.Contains(lowerKeyword) || itemNorm.Contains(lowerKeyword);
                        if (!textMatch) return false;

                        if (!string.IsNullOrEmpty(ma_cha))
                        {
                            // When a parent is set, rows without the parent column never match.
                            string rowMaCha = row.Table.Columns.Contains(_parentColumnName) ? row[_parentColumnName]?.ToString() : null;
                            if (rowMaCha != ma_cha) return false;
                        }

                        return true;
                    });

                    // Matching rows are copied into an empty clone and bound as a new view, and
                    // the copy's own RowFilter is left as it was.
                    DataTable filteredTable = _originalDataSource.Clone();

                    foreach (var row in filtered)
                        filteredTable.ImportRow(row);

                    this.ItemsSource = filteredTable.DefaultView;
                    this.SelectedItem = null;

                    // 🔥  ĐƯA DROPDOWN LÊN TRÊN CÙNG ĐÚNG THỜI ĐIỂM:
                    this.IsDropDownOpen = false;
                    this.IsDropDownOpen = filteredTable.Rows.Count > 0;
                }
            }
        }



        private static string RemoveDiacritics(string text)
        {
            // Decomposes the text to FormD, drops non-spacing marks, then recomposes it, e.g. 'ế'
            // becomes 'e'. Letters that do not decompose are kept unchanged.
            if (string.IsNullOrEmpty(text)) return text;

            string normalized = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (char c in normalized)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);
                if (uc != UnicodeCategory.NonSpacingMark)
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
        internal static bool IsEncoded(string text)
        {
            // True when removing marks changes the text, e.g. 'hà' gives true and 'ha' gives
            // false. FilterItems uses this result to choose LIKE matching.
            return RemoveDiacritics(text) != text;
        }
    }
}
