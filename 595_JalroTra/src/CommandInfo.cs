/*
 * Holds one menu command's settings as WPF dependency properties so that views can bind to them. A
 * caller assigns a DataRow to CommandData; the setter keeps the row and copies twelve of its
 * columns into the properties, which raises change notifications for any bindings. ApplicationBase
 * creates one instance in its constructor and BrowserBase reads it from the running application,
 * so the values seen there come from whichever row was last assigned. Until a row is set, every
 * property reads as an empty string.
 */
using System.Windows;
using System.Data;

namespace JalroTra
{
    public sealed class CommandInfo : DependencyObject
    {
        #region Declaration
        /// <summary>
        /// Each registered name must match its CLR wrapper's name below, since XAML and bindings
        /// resolve the property through this name while code goes through the wrapper.
        /// </summary>
        public static readonly DependencyProperty MenuIdProperty = DependencyProperty.Register("MenuId",
           typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty ReportFileProperty = DependencyProperty.Register("ReportFile",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        /// <summary>
        /// StoreProcedureName is filled from the store_proc column, while Execute, registered next,
        /// is filled from the procedure column; they are separate values.
        /// </summary>
        public static readonly DependencyProperty StoreProcedureNameProperty = DependencyProperty.Register("StoreProcedureName",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty ExecuteProperty = DependencyProperty.Register("Execute",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty Title2Property = DependencyProperty.Register("Title2",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty BarProperty = DependencyProperty.Register("Bar",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty Bar2Property = DependencyProperty.Register("Bar2",
            typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));


        /// <summary>
        /// The two Vietnamese and two English browse-field strings come from the vbrowse1,
        /// vbrowse2, ebrowse1 and ebrowse2 columns respectively.
        /// </summary>
        public static readonly DependencyProperty VietnameseBrowseFields1Property =
            DependencyProperty.Register("VietnameseBrowseFields1", typeof(string),
            typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty VietnameseBrowseFields2Property =
            DependencyProperty.Register("VietnameseBrowseFields2", typeof(string),
            typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty EnglishBrowseFields1Property =
            DependencyProperty.Register("EnglishBrowseFields1", typeof(string),
            typeof(CommandInfo), new UIPropertyMetadata(""));

        public static readonly DependencyProperty EnglishBrowseFields2Property =
            DependencyProperty.Register("EnglishBrowseFields2", typeof(string),
            typeof(CommandInfo), new UIPropertyMetadata(""));

        /// <summary>
        /// BrowseFields has no column of its own: OnCommandDataChanged sets it from
        /// VietnameseBrowseFields1, and other code may overwrite it afterwards.
        /// </summary>
        public static readonly DependencyProperty BrowseFieldsProperty = DependencyProperty.Register(
            "BrowseFields", typeof(string), typeof(CommandInfo), new UIPropertyMetadata(""));


        #endregion
        #region Properties

        public string MenuId
        {
            get { return (string)GetValue(MenuIdProperty); }
            set { SetValue(MenuIdProperty, value); }
        }

        public string ReportFile
        {
            get { return (string)GetValue(ReportFileProperty); }
            set { SetValue(ReportFileProperty, value); }
        }

        public string StoreProcedureName
        {
            get { return (string)GetValue(StoreProcedureNameProperty); }
            set { SetValue(StoreProcedureNameProperty, value); }
        }

        public string Execute
        {
            get
            {
                return (string)GetValue(ExecuteProperty);
            }
            set
            {
                SetValue(ExecuteProperty, value);
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Title2
        {
            get
            {
                return (string)GetValue(Title2Property);
            }
            set
            {
                SetValue(Title2Property, value);
            }
        }

        public string Bar
        {
            get
            {
                return (string)GetValue(BarProperty);
            }
            set
            {
                SetValue(BarProperty, value);
            }
        }

        public string Bar2
        {
            get
            {
                return (string)GetValue(Bar2Property);
            }
            set
            {
                SetValue(Bar2Property, value);
            }
        }

        public string VietnameseBrowseFields1
        {
            get
            {
                return (string)GetValue(VietnameseBrowseFields1Property);
            }
            set
            {
                SetValue(VietnameseBrowseFields1Property, value);
            }
        }

        public string VietnameseBrowseFields2
        {
            get
            {
                return (string)GetValue(VietnameseBrowseFields2Property);
            }
            set
            {
                SetValue(VietnameseBrowseFields2Property, value);
            }
        }

        public string EnglishBrowseFields1
        {
            get
            {
                return (string)GetValue(EnglishBrowseFields1Property);
            }
            set
            {
                SetValue(EnglishBrowseFields1Property, value);
            }
        }

        public string EnglishBrowseFields2
        {
            get
            {
                return (string)GetValue(EnglishBrowseFields2Property);
            }
            set
            {
                SetValue(EnglishBrowseFields2Property, value);
            }
        }

        public string BrowseFields
        {
            get
            {
                return (string)GetValue(BrowseFieldsProperty);
            }
            set
            {
                SetValue(BrowseFieldsProperty, value);
            }
        }

        /// <summary>
        /// The setter reloads every property from the row even when the same row is assigned again,
        /// so re-assigning a row whose values have changed refreshes the bindings.
        /// </summary>
        public DataRow CommandData
        {
            get { return _cmdInfo; }
            set
            {
                _cmdInfo = value;
                   
                OnCommandDataChanged();
            }
        }
        #endregion
        /// <summary>
        /// This field only backs CommandData. The properties keep their own copies, so later edits
        /// to the row are not seen until it is assigned again.
        /// </summary>
        private DataRow _cmdInfo = null;
        
        /// <summary>
        /// Requires a non-null row that has every column named below. A null row or a missing
        /// column makes the indexer throw partway through, leaving the earlier properties already
        /// updated. DBNull values become empty strings through ToString.
        /// </summary>
        private void OnCommandDataChanged()
        {

            MenuId = CommandData["menu_id"].ToString();
            ReportFile = CommandData["rep_file"].ToString();
            StoreProcedureName = CommandData["store_proc"].ToString();
            Execute = CommandData["procedure"].ToString();
            Title = CommandData["title"].ToString();
            Title2 = CommandData["title2"].ToString();
            Bar = CommandData["bar"].ToString();
            Bar2 = CommandData["bar2"].ToString();
            VietnameseBrowseFields1 = CommandData["vbrowse1"].ToString();
            VietnameseBrowseFields2 = CommandData["vbrowse2"].ToString();
            EnglishBrowseFields1 = CommandData["ebrowse1"].ToString();
            EnglishBrowseFields2 = CommandData["ebrowse2"].ToString();
            // BrowseFields always takes the vbrowse1 copy here; nothing in this method consults
            // the display language or the English fields.
            BrowseFields = VietnameseBrowseFields1;

            

        }
    }
}
