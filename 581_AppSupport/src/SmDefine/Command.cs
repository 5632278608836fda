/*
 * Models one menu entry with bindable properties and an optional list of child entries. Each
 * setter stores its field, then raises PropertyChanged with a name read from StringPool. An entry
 * is built empty or from a DataRow whose columns are also looked up by StringPool names, and it
 * can be duplicated with Copy or CopyTo. No member reads a property to decide behaviour, so the
 * class only carries and copies data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using AppSupport;

namespace SmDefine
{
    /// <summary>
    /// Đối tượng menu, dùng chung nhiều chỗ.
    /// </summary>
    public class Command : INotifyPropertyChanged
    {
        private bool _x86;
        private string _menuId;
        private string _menuId0;
        private string _bar;
        private string _bar2;
        private string _shortBar;
        private string _shortBar2;
        private string _nhMenu;
        private string _leftMenu;
        private string _procedure;
        private string _picture;
        private string _processPic;
        private string _processPic2;
        private string _processPic3;
        private string _processPic4;
        private string _colorMenu;
        private int? _color;
        private decimal? _stt;
        private string _vouchers;
        /// <summary>
        /// Child entries. Replacing the list raises a notification, but adding to or removing from
        /// the list does not, because List&lt;T&gt; does not report changes itself.
        /// </summary>
        private List<Command> _subMenuList;

        public bool x86
        {
            get { return this._x86; }
            // Every setter follows this pattern: store, then notify. It notifies even when the new
            // value equals the old one, so listeners may refresh without a real change.
            set { this._x86 = value; OnPropertyChanged(StringPool.GetString(1)); }
        }

        public string menu_id
        {
            get { return this._menuId; }
            set { this._menuId = value; OnPropertyChanged(StringPool.GetString(8)); }
        }

        public string menu_id0
        {
            get { return this._menuId0; }
            set { this._menuId0 = value; OnPropertyChanged(StringPool.GetString(23)); }
        }

        public string bar
        {
            get { return this._bar; }
            set { this._bar = value; OnPropertyChanged(StringPool.GetString(40)); }
        }

        public string bar2
        {
            get { return this._bar2; }
            set { this._bar2 = value; OnPropertyChanged(StringPool.GetString(47)); }
        }

        public string short_bar
        {
            get { return this._shortBar; }
            set { this._shortBar = value; OnPropertyChanged(StringPool.GetString(56)); }
        }

        public string short_bar2
        {
            get { return this._shortBar2; }
            set { this._shortBar2 = value; OnPropertyChanged(StringPool.GetString(75)); }
        }

        public string nh_menu
        {
            get { return this._nhMenu; }
            set { this._nhMenu = value; OnPropertyChanged(StringPool.GetString(96)); }
        }

        public string left_menu
        {
            get { return this._leftMenu; }
            set { this._leftMenu = value; OnPropertyChanged(StringPool.GetString(111)); }
        }

        public string procedure
        {
            get { return this._procedure; }
            set { this._procedure = value; OnPropertyChanged(StringPool.GetString(130)); }
        }

        public string picture
        {
            get { return this._picture; }
            set { this._picture = value; OnPropertyChanged(StringPool.GetString(149)); }
        }

        public string Process_Pic
        {
            get { return this._processPic; }
            set { this._processPic = value; OnPropertyChanged(StringPool.GetString(164)); }
        }

        public string Process_Pic2
        {
            get { return this._processPic2; }
            set { this._processPic2 = value; OnPropertyChanged(StringPool.GetString(187)); }
        }

        public string Process_Pic3
        {
            get { return this._processPic3; }
            set { this._processPic3 = value; OnPropertyChanged(StringPool.GetString(212)); }
        }

        public string Process_Pic4
        {
            get { return this._processPic4; }
            set { this._processPic4 = value; OnPropertyChanged(StringPool.GetString(237)); }
        }

        public string Color_Menu
        {
            get { return this._colorMenu; }
            set { this._colorMenu = value; OnPropertyChanged(StringPool.GetString(262)); }
        }

        public int? Color
        {
            get { return this._color; }
            set { this._color = value; OnPropertyChanged(StringPool.GetString(283)); }
        }

        public decimal? Stt
        {
            get { return this._stt; }
            set { this._stt = value; OnPropertyChanged(StringPool.GetString(294)); }
        }

        public string Vouchers
        {
            get { return this._vouchers; }
            set { this._vouchers = value; OnPropertyChanged(StringPool.GetString(301)); }
        }

        public List<Command> SubMenuList
        {
            get { return this._subMenuList; }
            set { this._subMenuList = value; OnPropertyChanged(StringPool.GetString(318)); }
        }

        // Hàm thông báo thuộc tính thay đổi giá trị cho binding
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised, so setters are cheap on
            // objects that no view is bound to.
            if (this.PropertyChanged != null)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Command()
        {
        }
        /// <summary>
        /// Reads ten columns by name. A column missing from the row's table makes the DataRow
        /// indexer throw, so the row must come from a query that returns all of them. Properties
        /// not listed here stay null or false.
        /// </summary>
        public Command(System.Data.DataRow r)
        {
            // The column key matches the property's notification name for menu_id, menu_id0, bar,
            // bar2, nh_menu, procedure and x86, while Color_Menu, Color and Stt read other pool
            // entries.
            this.menu_id = r[StringPool.GetString(8)].ToString().Trim();
            this.menu_id0 = r[StringPool.GetString(23)].ToString().Trim();
            this.bar = r[StringPool.GetString(40)].ToString().Trim();
            this.bar2 = r[StringPool.GetString(47)].ToString().Trim();
            this.nh_menu = r[StringPool.GetString(96)].ToString().Trim();
            this.procedure = r[StringPool.GetString(130)].ToString().Trim();
            // Unlike the other text columns, this value is not trimmed, so surrounding spaces are
            // kept.
            this.Color_Menu = r[StringPool.GetString(341)].ToString();
            // The nullable properties are only set when the value is not DBNull, leaving them null
            // otherwise. Unboxing needs the exact stored type: an int column for Color, decimal
            // for Stt and bool for x86, otherwise an InvalidCastException is thrown.
            if (!(r[StringPool.GetString(362)] == System.DBNull.Value)) this.Color = (int?)r[StringPool.GetString(362)];
            if (!(r[StringPool.GetString(373)] == System.DBNull.Value)) this.Stt = (decimal?)r[StringPool.GetString(373)];
            // Subscribers cannot attach before the constructor ends, so the setter calls made here
            // raise no events.
            if (!(r[StringPool.GetString(1)] == System.DBNull.Value)) this.x86 = (bool)r[StringPool.GetString(1)];
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Sao chép nội dung ra đối tượng mới.
        /// </summary>
        /// <returns>Đối tượng sao chép</returns>
        public Command Copy()
        {
            // A new, empty target has no subscribers, so CopyTo raises no events here. The copy
            // shares the same string instances, which are immutable.
            Command copy = new Command();
            this.CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// Sao chép thuộc tính đối tượng này vào đối tượng khác.
        /// </summary>
        /// <param name="cmd">Đối tượng đích</param>
        public void CopyTo(Command cmd)
        {
            // All assignments go through the setters, so a bound target raises one PropertyChanged
            // for each of the 18 properties. Vouchers and SubMenuList are not assigned: Copy
            // leaves them null, and CopyTo keeps the target's existing values.
            cmd.menu_id = this.menu_id;
            cmd.menu_id0 = this.menu_id0;
            cmd.bar = this.bar;
            cmd.bar2 = this.bar2;
            cmd.short_bar = this.short_bar;
            cmd.short_bar2 = this.short_bar2;
            cmd.nh_menu = this.nh_menu;
            cmd.left_menu = this.left_menu;
            cmd.procedure = this.procedure;
            cmd.picture = this.picture;
            cmd.Process_Pic = this.Process_Pic;
            cmd.Process_Pic2 = this.Process_Pic2;
            cmd.Process_Pic3 = this.Process_Pic3;
            cmd.Process_Pic4 = this.Process_Pic4;
            cmd.Color_Menu = this.Color_Menu;
            cmd.Color = this.Color;
            cmd.Stt = this.Stt;
            cmd.x86 = this.x86;
        }
    }
}
