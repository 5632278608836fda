using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;

namespace xStartup
{
    /// <summary>
    /// A ViewBase whose own style and item container style are looked up in resources keyed by the
    /// runtime type.
    /// </summary>
    public class ImageView : ViewBase
    {
        /// <summary>
        /// Gets the default style key for the custom view
        /// </summary>
        protected override object DefaultStyleKey
        {
            // Keyed by this.GetType(), so a subclass looks for resources under its own type rather
            // than under ImageView.
            get { return new ComponentResourceKey(this.GetType(), "ImageView"); }
        }

        /// <summary>
        /// Gets the Style key used in this custom view to explicitly lookup the Style for the item containers[ListBoxItem]
        /// </summary>
        protected override object ItemContainerDefaultStyleKey
        {
            get { return new ComponentResourceKey(this.GetType(), "ImageViewItemStyle"); }
        }

    }
    /// <summary>
    /// Holds the entries of the icon folder that are not hidden, read once when the collection is
    /// constructed.
    /// </summary>
    public class FileCollection : ObservableCollection<FileSystemInfo>
    {
        public FileCollection()
        {
            string sDataPath = Environment.GetEnvironmentVariable("%appdata%\\ICON");
            // When the variable is unset or empty, no folder is read and the collection stays
            // empty.
            if (string.IsNullOrEmpty(sDataPath)) return;
            // Gives "../Images/Icons\", which is relative and so resolves against the process's
            // current directory.
            string iconDir = string.Format(@"{0}Icons\", "../Images/");
            DirectoryInfo sm1 = new DirectoryInfo(iconDir);
            FileSystemInfo[] fi = sm1.GetFileSystemInfos();
            foreach (FileSystemInfo dir in fi)
            {
                // Both files and subfolders are added.
                if ((dir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) this.Add(dir);
            }
        }
        

    }


}
