/*
 * Holds one menu entry as a data-bound object: identifiers, captions, a procedure name, picture
 * names, colour, ordering and voucher text. Each property setter stores the new value and then
 * raises PropertyChanged with that property's own name, so bound controls refresh. Entries can
 * nest through SubMenuList, so a set of Command objects can form a menu tree. No call order is
 * required; any property can be set at any time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace SmDefine
{
    /// <summary>
    /// The string passed to OnPropertyChanged in each setter must match the property name exactly,
    /// because listeners match on that text; renaming a property without its literal would leave
    /// bound controls stale.
    /// </summary>
    public class Command:INotifyPropertyChanged
    {

        private string _menu_id;
        public string menu_id
        {
            get { return _menu_id; }
            // The setter has no equality check, so assigning "A" to menu_id twice raises two
            // notifications, not one.
            set { _menu_id = value; OnPropertyChanged("menu_id"); }
        }
        private string _menu_id0;
        public string menu_id0
        {
            get { return _menu_id0; }
            set { _menu_id0 = value; OnPropertyChanged("menu_id0"); }
        }
        private string _bar;
        public string bar
        {
            get { return _bar; }
            set { _bar = value; OnPropertyChanged("bar"); }
        }
        private string _bar2;
        public string bar2
        {
            get { return _bar2; }
            set { _bar2 = value; OnPropertyChanged("bar2"); }
        }
        private string _short_bar;
        public string short_bar
        {
            get { return _short_bar; }
            set { _short_bar = value; OnPropertyChanged("short_bar"); }
        }
        private string _short_bar2;
        public string short_bar2
        {
            get { return _short_bar2; }
            set { _short_bar2 = value; OnPropertyChanged("short_bar2"); }
        }
        private string _nh_menu;
        public string nh_menu
        {
            get { return _nh_menu; }
            set { _nh_menu = value; OnPropertyChanged("nh_menu"); }
        }
        private string _left_menu;
        public string left_menu
        {
            get { return _left_menu; }
            set { _left_menu = value; OnPropertyChanged("left_menu"); }
        }
        private string _procedure;
        public string procedure
        {
            get { return _procedure; }
            set { _procedure = value; OnPropertyChanged("procedure"); }
        }
        private string _picture;
        public string picture
        {
            get { return _picture; }
            set { _picture = value; OnPropertyChanged("picture"); }
        }
        private string _Process_Pic;
        public string Process_Pic
        {
            get { return _Process_Pic; }
            set { _Process_Pic = value; OnPropertyChanged("Process_Pic"); }
        }
        private string _Process_Pic2;
        public string Process_Pic2
        {
            get { return _Process_Pic2; }
            set { _Process_Pic2 = value; OnPropertyChanged("Process_Pic2"); }
        }
        private string _Process_Pic3;
        public string Process_Pic3
        {
            get { return _Process_Pic3; }
            set { _Process_Pic3 = value; OnPropertyChanged("Process_Pic3"); }
        }
        private string _Process_Pic4;
        public string Process_Pic4
        {
            get { return _Process_Pic4; }
            set { _Process_Pic4 = value; OnPropertyChanged("Process_Pic4"); }
        }
        private string _Color_Menu;
        public string Color_Menu
        {
            get { return _Color_Menu; }
            set { _Color_Menu = value; OnPropertyChanged("Color_Menu"); }
        }
        /// <summary>
        /// Null is stored and reported like any other value, so a cleared colour still notifies
        /// listeners.
        /// </summary>
        private Nullable<int> _Color;
        public Nullable<int> Color
        {
            get { return _Color; }
            set { _Color = value; OnPropertyChanged("Color"); }
        }
        /// <summary>
        /// Stt accepts decimals and null.
        /// </summary>
        private Nullable<decimal> _Stt;
        public Nullable<decimal> Stt
        {
            get { return _Stt; }
            set { _Stt = value; OnPropertyChanged("Stt"); }
        }
        private string _Vouchers;
        public string Vouchers
        {
            get { return _Vouchers; }
            set { _Vouchers = value; OnPropertyChanged("Vouchers"); }
        }
        /// <summary>
        /// Only replacing the whole list raises a notification; List&lt;T&gt; itself raises no
        /// events, so adding or removing items in the current list goes unseen by listeners. The
        /// field stays null until something assigns a list.
        /// </summary>
        private List<Command> _SubMenuList;
        public List<Command> SubMenuList
        {
            get { return _SubMenuList; }
            set { _SubMenuList = value; OnPropertyChanged("SubMenuList"); }
        }
        private Nullable<int> _Is_Default;
        public Nullable<int> Is_Default
        {
            get { return _Is_Default; }
            set { _Is_Default = value; OnPropertyChanged("Is_Default"); }
        }
        /// <summary>
        /// The null check is needed because the event has no handlers until something subscribes;
        /// invoking it without handlers would throw a NullReferenceException.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// Binding frameworks subscribe here; each handler gets this object as sender and the
        /// changed property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
