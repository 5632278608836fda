using System;
using System.Data;
using System.Linq;
using DalnoLio;


namespace SmGroupTreeLib
{
    /// <summary>
    /// Holds the user's grouping and tree choices, plus the dmnhvt category list that is read once
    /// when an instance is created.
    /// </summary>
    public class GroupItemData
    {
        public DataType1 Data1 { get; set; }
        public DataType2 Data2 { get; set; }
        public DataTable Dmnhvt { get; set; }
        public GroupItemData()
        {
            Data1 = new DataType1();
            Data2 = new DataType2();
            // These columns are the ones GroupTree reads from its group-info table: loai_nh,
            // ma_nh, ma_nh_me, bac_cay, tree_sort, ten_nh and ten_nh2.
            Dmnhvt =
                Sql.ExcuteReader(
                        "Select loai_nh, ma_nh, ten_nh, ten_nh2, ma_nh_me, bac_cay,tree_sort from dmnhvt")
                    .Tables[0];
        }


        public class DataType1
        {
            internal DataType1()
            {
                // "0" marks a level as unused, and Group skips it.
                Text2 = Text3 = Text1 = "0";
                Sort = "1";
            }

            /// <summary>
            /// Đọc thuộc tính này để lấy danh sách tên cột dùng để group select các cột, khi group select chỉ cột sẽ được select lên
            /// </summary>
            public string GroupFields
            {
                get
                {
                    // An empty Group returns "" instead of a lone "nh_vt".
                    if (Group == "")
                        return "";
                    // Each level is prefixed with nh_vt, e.g. Group "1;3" gives "nh_vt1;nh_vt3".
                    string result =
                        string.Join(";",
                            Group.Split(new[] { ';' }).Select(x => string.Format("nh_vt{0}", x)).ToArray());
                    return result;
                }
            }

            /// <summary>
            /// Đọc thuộc tính này để lấy danh sách cột dùng group theo theo nhóm. Số cột có thể có là 0, 1, 2, 3
            /// </summary>
            public string Group
            {
                get
                {
                    // Used levels are joined with ';' in the order Text1, Text2, Text3, so "0",
                    // "2", "1" gives "2;1".
                    string result = "";
                    if (Text1 != "0")
                        result = Text1;
                    if (Text2 != "0")
                        result = result + (result == "" ? "" : ";") + Text2;
                    if (Text3 != "0")
                        result = result + (result == "" ? "" : ";") + Text3;
                    return result;
                }
            }
            /// <summary>
            /// Đọc thuộc tính này để lấy tên cột dùng order
            /// </summary>
            public string SortField
            {
                get
                {
                    // "1" sorts by name in the UI language and "2" by code; any other value gives
                    // "", which adds no extra sort.
                    switch (Sort)
                    {
                        case "1":
                            return StartupBase.IsVie ? "ten_vt" : "ten_vt2";
                        case "2":
                            return "ma_vt";
                    }
                    return "";
                }
            }
            public bool IsChecked { get; set; }
            public string Text1 { get; set; }
            public string Text2 { get; set; }
            public string Text3 { get; set; }
            public string Sort { get; set; }
        }

        public class DataType2
        {
            internal DataType2()
            {
                SelectedValue = "1";
                Sort = "1";
            }

            public bool IsChecked { get; set; }
            public string SelectedValue { get; set; }
            public string Sort { get; set; }

            /// <summary>
            /// Đọc thuộc tính này để lấy tên cột dùng dạng cây
            /// </summary>
            public string TreeField
            {
                // E.g. SelectedValue "2" gives "nh_vt2"; GroupTree reads the trailing digit back
                // as loai_nh.
                get { return string.Format("nh_vt{0}", SelectedValue); }
            }

            /// <summary>
            /// Đọc thuộc tính này để lấy tên cột dùng sort
            /// </summary>
            public string SortField
            {
                get
                {
                    switch (Sort)
                    {
                        case "1":
                            return StartupBase.IsVie ? "ten_vt" : "ten_vt2";
                        case "2":
                            return "ma_vt";
                    }
                    return "";
                }
            }
        }
    }
}
