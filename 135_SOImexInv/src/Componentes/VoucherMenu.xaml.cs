/*
 * Context menu whose item clicks all start an import keyed by the clicked item's Name, with
 * headers translated through Config.GetLan when the Vietnamese setting is off.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

using SmVcLib4;
using SmErrorLib;
using LorlaNor;
using DalnoLio;
using ZalsaNex;

namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for VoucherMenu.xaml
    /// </summary>
    public partial class VoucherMenu : ContextMenu
    {
        public static SqlCommand TransFilterCmd;
        public static string ma_ct = "";
        public static string LanguageId = "";
        public static int Mst_count = 0;
        /// <summary>
        /// Static, so shared by every menu; DsTrans takes whatever StartUpTrans.DsTrans holds when
        /// this type is first initialized.
        /// </summary>
        public static DataSet DsTrans = StartUpTrans.DsTrans;
        public VoucherMenu()
        {
            InitializeComponent();
            // One handler on the menu catches clicks bubbling up from any item.
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(mnu_OnClicked));
        }

        private void mnu_Loaded(object sender, RoutedEventArgs e)
        {
            if (StartupBase.IsVie) return;
            // Only direct menu items are relabelled; separators and nested submenu items are left
            // unchanged.
            foreach (var item in Items)
            {
                if (!(item is MenuItem))
                    continue;

                var menuitem = (MenuItem)item;
                string name = menuitem.Name;
                menuitem.Header = Config.GetLan(name, $"{menuitem.Header}");
            }
        }

        private void mnu_OnClicked(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = e.OriginalSource as MenuItem;
            if (mnu == null) return;
            SOImexInv.Imex.Importer.Import(mnu.Name);
        }
    }
}
