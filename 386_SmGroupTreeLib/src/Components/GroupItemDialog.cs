using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;

namespace SmGroupTreeLib.Components
{
    /// <summary>
    /// Lets the user choose how a report is grouped: by up to three item-group levels (Data1) or
    /// as the tree of one level (Data2), each with its sort order. OK writes the choices into
    /// Data and closes with DialogResult true; Cancel or Escape leaves Data as it was.
    /// </summary>
    public class GroupItemDialog : Form
    {
        private GroupItemData data;
        private readonly RadioButton optGroup = new RadioButton();
        private readonly RadioButton optTree = new RadioButton();
        private readonly ComboBox[] cboLevels = { new ComboBox(), new ComboBox(), new ComboBox() };
        private readonly ComboBox cboGroupSort = new ComboBox();
        private readonly ComboBox cboTreeLevel = new ComboBox();
        private readonly ComboBox cboTreeSort = new ComboBox();

        public GroupItemDialog()
        {
            bool vie = StartupBase.IsVie;
            Title = vie ? "Nhóm số liệu" : "Group data";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel root = new StackPanel { Margin = new Thickness(10) };
            optGroup.Content = vie ? "Nhóm theo nhóm vật tư" : "Group by item groups";
            optGroup.GroupName = optTree.GroupName = "GroupItemDialog";
            root.Children.Add(optGroup);
            for (int i = 0; i < cboLevels.Length; i++)
                root.Children.Add(Row((vie ? "Nhóm " : "Level ") + (i + 1), cboLevels[i]));
            root.Children.Add(Row(vie ? "Sắp xếp" : "Sort by", cboGroupSort));

            optTree.Content = vie ? "Dạng cây theo nhóm vật tư" : "Tree by item group";
            optTree.Margin = new Thickness(0, 10, 0, 0);
            root.Children.Add(optTree);
            root.Children.Add(Row(vie ? "Loại nhóm" : "Group type", cboTreeLevel));
            root.Children.Add(Row(vie ? "Sắp xếp" : "Sort by", cboTreeSort));

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            Button ok = new Button { Content = vie ? "Nhận" : "OK", Width = 80, IsDefault = true };
            Button cancel = new Button { Content = vie ? "Hủy bỏ" : "Cancel", Width = 80, IsCancel = true, Margin = new Thickness(6, 0, 0, 0) };
            ok.Click += Ok_Click;
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            root.Children.Add(buttons);
            Content = root;

            optGroup.Checked += (s, e) => EnableChoices();
            optTree.Checked += (s, e) => EnableChoices();
            Loaded += (s, e) => optGroup.Focus();
        }

        /// <summary>The choices shown and, after OK, written back.</summary>
        public GroupItemData Data
        {
            get { return data; }
            set { data = value; Fill(); }
        }

        private static StackPanel Row(string label, ComboBox combo)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(20, 4, 0, 0) };
            row.Children.Add(new TextBlock { Text = label, Width = 90, VerticalAlignment = VerticalAlignment.Center });
            combo.Width = 180;
            combo.DisplayMemberPath = "Value";
            combo.SelectedValuePath = "Key";
            row.Children.Add(combo);
            return row;
        }

        /// <summary>Group types (loai_nh) present in Dmnhvt, in order.</summary>
        private List<string> GroupTypes()
        {
            List<string> types = new List<string>();
            if (data != null && data.Dmnhvt != null && data.Dmnhvt.Columns.Contains("loai_nh"))
                types = data.Dmnhvt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["loai_nh"]).Trim())
                    .Where(t => t != "").Distinct().OrderBy(t => t).ToList();
            return types;
        }

        private void Fill()
        {
            if (data == null) return;
            bool vie = StartupBase.IsVie;
            List<string> types = GroupTypes();
            List<KeyValuePair<string, string>> levels = types.Select(t => new KeyValuePair<string, string>(t, (vie ? "Nhóm vật tư " : "Item group ") + t)).ToList();
            List<KeyValuePair<string, string>> sorts = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("1", vie ? "Tên vật tư" : "Item name"),
                new KeyValuePair<string, string>("2", vie ? "Mã vật tư" : "Item code")
            };

            List<KeyValuePair<string, string>> withNone = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("0", "") };
            withNone.AddRange(levels);
            string[] current = { data.Data1.Text1, data.Data1.Text2, data.Data1.Text3 };
            for (int i = 0; i < cboLevels.Length; i++)
            {
                cboLevels[i].ItemsSource = withNone;
                cboLevels[i].SelectedValue = withNone.Any(x => x.Key == current[i]) ? current[i] : "0";
            }
            cboGroupSort.ItemsSource = sorts;
            cboGroupSort.SelectedValue = data.Data1.Sort;
            cboTreeLevel.ItemsSource = levels;
            cboTreeLevel.SelectedValue = data.Data2.SelectedValue;
            cboTreeSort.ItemsSource = sorts;
            cboTreeSort.SelectedValue = data.Data2.Sort;

            // Neither chosen yet: grouping is offered first.
            if (data.Data2.IsChecked && !data.Data1.IsChecked) optTree.IsChecked = true;
            else optGroup.IsChecked = true;
            EnableChoices();
        }

        private void EnableChoices()
        {
            bool group = optGroup.IsChecked == true;
            foreach (ComboBox c in cboLevels) c.IsEnabled = group;
            cboGroupSort.IsEnabled = group;
            cboTreeLevel.IsEnabled = !group;
            cboTreeSort.IsEnabled = !group;
        }

        private static string Value(ComboBox combo, string empty)
        {
            return combo.SelectedValue == null ? empty : combo.SelectedValue.ToString();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (data != null)
            {
                bool group = optGroup.IsChecked == true;
                // A tree needs a group type; with none chosen TreeField would name no column.
                if (!group && cboTreeLevel.SelectedValue == null)
                {
                    cboTreeLevel.Focus();
                    return;
                }
                data.Data1.IsChecked = group;
                data.Data2.IsChecked = !group;
                data.Data1.Text1 = Value(cboLevels[0], "0");
                data.Data1.Text2 = Value(cboLevels[1], "0");
                data.Data1.Text3 = Value(cboLevels[2], "0");
                data.Data1.Sort = Value(cboGroupSort, "");
                data.Data2.SelectedValue = Value(cboTreeLevel, data.Data2.SelectedValue);
                data.Data2.Sort = Value(cboTreeSort, "");
            }
            IsCancel = false;
            DialogResult = true;
        }
    }
}
