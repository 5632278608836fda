// Classes of the shell that the tree does not hold, written from how its code calls them, with only the
// members it calls. (The hidden string table and the call proxies are in HiddenStandIns.cs.)
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace Launcher
{
    /// <summary>One picture of a ColorTileBase: the bitmap, its pixel bytes and the size of its cells.</summary>
    public class ImageFrame
    {
        public System.Drawing.Bitmap Image;
        public byte[] Bytes;
        public byte[] PixelData;
        public int CellWidth;
        public int CellHeight;
    }

    internal delegate void RefIntSwapHandler(ref int first, ref int second);

    /// <summary>
    /// The connection rows of this program in ..\Startup\Config.xml (the AppCode element that names it): data
    /// source, user, password, label. Load reads them, Save writes them back; the shell reads them again with
    /// StartupApplication.LoadConfiguration.
    /// </summary>
    public class DetailModel
    {
        public DataTable Table = new DataTable("AppCode");
        public DataTable Data { get { return Table; } }

        private static string FilePath { get { return StartupApplication.ApplicationFolder + @"..\Startup\Config.xml"; } }

        private static XElement ProgramElement(XDocument config)
        {
            return config.Root.Elements("AppCode").First(e => (string)e.Element("ExecutableFilename") == "Launcher");
        }

        public void Load()
        {
            Table = JalroTra.XmlTrans.DataTableDeserialize(ProgramElement(XDocument.Load(FilePath)));
        }

        public void Save()
        {
            XDocument config = XDocument.Load(FilePath);
            XElement program = ProgramElement(config);
            program.Elements("Row").Remove();
            // The rows go before the other children: the first child names the row elements when the
            // file is read again (JalroTra.XmlTrans.DataTableDeserialize).
            program.AddFirst(Table.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted)
                .Select(row => new XElement("Row", Table.Columns.Cast<DataColumn>().Select(c => new XElement(c.ColumnName, row[c].ToString())))).ToArray());
            config.Save(FilePath);
            Table.AcceptChanges();
        }
    }

    /// <summary>A window the shell opens by name (PageRouter); size is its width and height.</summary>
    public class PageView : Window
    {
        public PageView(double size)
        {
            Width = size;
            Height = size;
        }

        public void ShowPage()
        {
            Show();
        }
    }

    /// <summary>One hot spot of the graphic menu: the command it opens and the colour that marks it on the map.</summary>
    public class CommandRecord
    {
        public int Index;
        public SmDefine.Command Command = new SmDefine.Command();
        public Color Color;
        public string GroupKey;
        public string GroupName;
    }

    /// <summary>The hot spots of one graphic menu, in the order of their index.</summary>
    public class CommandQuery : IEnumerable<CommandRecord>
    {
        protected readonly SortedList<int, CommandRecord> records = new SortedList<int, CommandRecord>();

        public IEnumerator<CommandRecord> GetEnumerator()
        {
            return records.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CommandCollection : CommandQuery
    {
        public void Add(int index, CommandRecord record)
        {
            records.Add(index, record);
        }
    }

    /// <summary>A click on a hot spot of the graphic menu: the spot and the record (command and colour) it stands for.</summary>
    public class HotSpotEventArgs : EventArgs
    {
        public AppOptions.HotSpot HotSpot;
        public CommandRecord Item { get { return HotSpot.Item; } }
        public CommandRecord Entry { get { return HotSpot.Item; } }
    }

    /// <summary>
    /// The graphic menu: a picture (Source) over a hot-spot map of the same size (HotSpotMap), where each
    /// command's area is painted in its record's colour. A click reads the map's colour under the pointer and
    /// raises HotSpotClicked for the record of that colour.
    /// </summary>
    public class AppOptions : Image
    {
        public class HotSpot
        {
            public CommandRecord Item;
        }

        public readonly Image HotSpotMap = new Image();
        public readonly Image CaptionImage = new Image();
        public readonly List<CommandRecord> Items = new List<CommandRecord>();
        public Uri OwnerUri;
        public Uri TitleUri;
        public BitmapSource BaseBitmap;
        public bool IsEditable;
        public bool ShowHotSpots;
        public bool UseCache;
        private readonly Dictionary<int, HotSpot> hotSpots = new Dictionary<int, HotSpot>();

        public event EventHandler<HotSpotEventArgs> HotSpotClicked;

        /// <summary>Forgets the spots of the previous picture and shows its base bitmap.</summary>
        public void ResetHotSpots()
        {
            hotSpots.Clear();
            if (BaseBitmap != null) Source = BaseBitmap;
        }

        /// <summary>Makes one spot for each record in Items, found by its colour.</summary>
        public void RefreshHotSpots()
        {
            hotSpots.Clear();
            foreach (CommandRecord record in Items)
                hotSpots[ColorKey(record.Color)] = new HotSpot { Item = record };
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            BitmapSource map = HotSpotMap.Source as BitmapSource;
            if (map == null || ActualWidth == 0 || ActualHeight == 0) return;
            Point p = e.GetPosition(this);
            int x = (int)(p.X * map.PixelWidth / ActualWidth), y = (int)(p.Y * map.PixelHeight / ActualHeight);
            if (x < 0 || y < 0 || x >= map.PixelWidth || y >= map.PixelHeight) return;
            byte[] pixel = new byte[4];
            new FormatConvertedBitmap(map, PixelFormats.Bgra32, null, 0).CopyPixels(new Int32Rect(x, y, 1, 1), pixel, 4, 0);
            HotSpot spot;
            if (hotSpots.TryGetValue(ColorKey(Color.FromRgb(pixel[2], pixel[1], pixel[0])), out spot) && HotSpotClicked != null)
                HotSpotClicked(this, new HotSpotEventArgs { HotSpot = spot });
        }

        private static int ColorKey(Color c)
        {
            return (c.R << 16) | (c.G << 8) | c.B;
        }
    }

    /// <summary>Picture helpers of the graphic menu.</summary>
    public class ImageHelper
    {
        public BitmapSource LoadImage(Uri uri)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = uri;
            image.EndInit();
            return image;
        }

        public System.Drawing.Bitmap convertBitmap(BitmapSource source)
        {
            MemoryStream stream = new MemoryStream();
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            return new System.Drawing.Bitmap(stream);
        }

        public bool IsRGBMatch(System.Drawing.Color a, System.Drawing.Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B;
        }
    }

    // MainWindow and ActivationWindow declare IComponentConnector with a hand-written InitializeComponent and
    // no XAML; no markup connects named elements to them.
    public partial class MainWindow
    {
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }
    }

    public partial class ActivationWindow
    {
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }
    }

    /// <summary>Asks whether to change the SQL Server password that is about to expire (CheckPasswordExpiry).</summary>
    public class PasswordWarningWindow : Window
    {
        public readonly TextBlock MessageText = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap, Text = "The password of the SQL Server login expires soon." };
        public readonly Button ChangeButton = new Button { Content = "Change", Margin = new Thickness(5), MinWidth = 75, IsDefault = true };
        public readonly Button CloseButton = new Button { Content = "Close", Margin = new Thickness(5), MinWidth = 75, IsCancel = true };

        public PasswordWarningWindow()
        {
            Title = "Launcher";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ChangeButton.Click += (o, e) => DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ChangeButton);
            buttons.Children.Add(CloseButton);
            StackPanel panel = new StackPanel();
            panel.Children.Add(MessageText);
            panel.Children.Add(buttons);
            Content = panel;
        }
    }

    /// <summary>Takes a new SQL Server password for a server and login.</summary>
    public class ChangeSqlPasswordForm : Window
    {
        public readonly Infragistics.Windows.Editors.XamTextEditor ServerTextBox = new Infragistics.Windows.Editors.XamTextEditor();
        public readonly Infragistics.Windows.Editors.XamTextEditor DatabaseTextBox = new Infragistics.Windows.Editors.XamTextEditor();
        public readonly Infragistics.Windows.Editors.XamTextEditor NewPassBox = new Infragistics.Windows.Editors.XamTextEditor();

        public ChangeSqlPasswordForm()
        {
            Title = "Launcher";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Button ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(5), IsDefault = true };
            ok.Click += (o, e) => DialogResult = true;
            StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 250 };
            foreach (UIElement element in new UIElement[] { new TextBlock { Text = "Server" }, ServerTextBox, new TextBlock { Text = "Login" }, DatabaseTextBox, new TextBlock { Text = "New password" }, NewPassBox, ok })
                panel.Children.Add(element);
            Content = panel;
        }

        /// <summary>Fills in the server and login of the connection string; status is the warning that led here.</summary>
        public void ShowConnectionInfo(string connectionString, int status)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            ServerTextBox.Text = builder.DataSource;
            DatabaseTextBox.Text = builder.UserID;
        }
    }

    /// <summary>A row filter "column = 'value'" for DataTable.Select.</summary>
    internal static class Def
    {
        public static string SelectExpression(string column, string value)
        {
            return column + " = '" + value.Replace("'", "''") + "'";
        }
    }

    /// <summary>The language code of Korean (M_LAN).</summary>
    internal static class DB
    {
        public const string KOR = "KR";
    }

    /// <summary>The names of the columns of SysObject.CommandInfo that the shell looks rows up by.</summary>
    internal static class ColumnTag
    {
        public const string CommandCode = "menu_id";
    }

    /// <summary>The nation of the company (CommandInfo.Gete) and the codes compared with it.</summary>
    internal static class SmCommandTable
    {
        public const string NATIONAMERICA = "US";
        public const string NATIONKOREA = "KR";

        public static class COMPANYSTR
        {
            public static class COMPANYTABLE
            {
                public const string NATIONID = "NATIONID";
            }
        }

        /// <summary>The value of the column in the table's first row, "" when the table, the row or the column is missing.</summary>
        public static string Gete(this DataTable table, string column)
        {
            return table != null && table.Columns.Contains(column) && table.Rows.Count > 0 ? table.Rows[0][column].ToString() : "";
        }
    }

    /// <summary>Whether the shell's SysObject already holds the document table (DmdmInfo).</summary>
    internal static class DmdmInfo
    {
        public static bool Exists()
        {
            DataTable table = JalroTra.StartupBase.SysObj.DmdmInfo;
            return table != null && table.Rows.Count > 0;
        }
    }

    internal static class SmDataConnect
    {
        /// <summary>A call of the stored procedure.</summary>
        public static System.Data.SqlClient.SqlCommand GetSqlCommand(string procedure)
        {
            return new System.Data.SqlClient.SqlCommand(procedure) { CommandType = CommandType.StoredProcedure };
        }
    }

    internal enum EnumIEVMfunctID
    {
        Sorter_ReadMode = 1
    }

    internal static class ConvertMd5
    {
        /// <summary>The hash as lower-case hex digits.</summary>
        public static string Md5(byte[] hash)
        {
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }

    internal static class ComUtil
    {
        /// <summary>The rights of the user in the chosen unit, by right number.</summary>
        public static readonly Dictionary<int, object> Permissions = new Dictionary<int, object>();
    }

    /// <summary>Starts the login program, skipping its own start screen.</summary>
    internal class C3Launch
    {
        public static readonly C3Launch Current = new C3Launch();

        public void LauncLoginSkip(string program, string language)
        {
            System.Diagnostics.Process.Start(program, language);
        }
    }

    internal static class SystemBase
    {
        /// <summary>Runs before the application object exists: the program's folder becomes the current
        /// folder, so the settings the shell reads by relative path (..\Startup\) are found there.</summary>
        public static void AppInit()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }
    }

    /// <summary>The state of the registration event waiting to be sent to the upgrade service (UpdateHelpers).</summary>
    internal static class SmMainWindow
    {
        public static string REGISTER_EVENT_STATUS = string.Empty;
        public static int EDIT_MODE_ENABLED;
        public static int REQUEST_EVENT_STATUS;
    }

    internal static class SmConstants
    {
        /// <summary>The tick count of the process when the registration event was raised.</summary>
        public static string REG_TICK_CNT { get { return Environment.TickCount.ToString(); } }
    }

    /// <summary>The panel of links the main window can show; none is configured in the source.</summary>
    internal static class LinkPanel
    {
        private static readonly List<UIElement> pages = new List<UIElement>();

        public static void ClearPageList()
        {
            pages.Clear();
        }

        public static UIElement LoadPanel(int index)
        {
            return index >= 0 && index < pages.Count ? pages[index] : null;
        }
    }

    public partial class MainWindow
    {
        private static Func<DataRow, bool> isVisibleRow;
        private static Func<System.Reflection.MethodInfo, bool> isEntryPoint;
        private static System.Threading.ParameterizedThreadStart scanThreadStart;
        private bool contentLoaded;
    }

    public partial class StartupApplication
    {
        /// <summary>
        /// The procedure that reads the system settings of a step: code 80 the settings (it takes the
        /// caller's parameters), 85 the parameters. The other copy of this program names the same two
        /// for its step (663_App App.LoadSystemData.cs: LoadSystemData, "sys_version_select" and
        /// "sys_version_bno_select" followed by the step).
        /// </summary>
        private static string CmdOthSys(string sysComCode, string step)
        {
            return (sysComCode == "80" ? "sys_version_select" : "sys_version_bno_select") + step;
        }
    }

    public partial class ServerDialog
    {
        /// <summary>Acts as a click on the button (a double-click in the list confirms it).</summary>
        private static void ProcessInput(Window owner, Button button, RoutedEventArgs e)
        {
            button.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
    }

    partial class SystemContextMenu
    {
        /// <summary>The brush of the highlighted item.</summary>
        public Brush HighlightBrush
        {
            get { return Resources[SystemColors.HighlightBrushKey] as Brush; }
            set { Resources[SystemColors.HighlightBrushKey] = value; }
        }
    }

    public abstract partial class ColorTileBase
    {
        protected ColorTileBase(ColorTileBase source)
        {
            firstFrame = source.firstFrame;
            secondFrame = source.secondFrame;
            tint = source.tint;
            isVisible = source.isVisible;
            isEnabled = source.isEnabled;
            palette = source.palette;
        }
    }
}

namespace SmPropertyMdiChild
{
    internal static class PropertyMdiChildData
    {
        public static class CommonCache
        {
            /// <summary>The program folder, where the modules leave their temporary files.</summary>
            public static string SmDirectoryRoot { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        }
    }
}

namespace SmPropertyBusiness
{
    internal static class PropertyBusinessData
    {
        /// <summary>Gives the window the language of the current culture, so bindings format numbers and dates with it.</summary>
        public static void ApplyCultureInfoEx(FrameworkElement element)
        {
            element.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
        }
    }
}

namespace Launcher.Properties
{
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        /// <summary>"Y" when the installation is a product installation (CheckRequiredDataFiles).</summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string IsProduct
        {
            get { return (string)this["IsProduct"]; }
            set { this["IsProduct"] = value; }
        }
    }
}

namespace CalbeVan.Properties
{
    // The settings class is 663_App's; the upgrade service's address is the one it lacks.
    internal sealed partial class Settings
    {
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.SpecialSetting(System.Configuration.SpecialSetting.WebServiceUrl)]
        [System.Configuration.DefaultSettingValue("http://localhost/upgrade/index.php")]
        public string CalbeVan_vn_com_fast_upgrade_UpdateLookup
        {
            get { return (string)this["CalbeVan_vn_com_fast_upgrade_UpdateLookup"]; }
        }
    }
}
