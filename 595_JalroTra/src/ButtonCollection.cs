/*
 * Exposes an ItemsControl's Items as a list of ToolBarButton. Add returns the new item's index,
 * and the indexer yields null for an item that is not a ToolBarButton and throws when i is out of
 * range.
 */
using SysLib;
using System.Windows;

using System.Windows.Controls;

namespace JalroTra
{
    public class ButtonCollection : ItemsControl
    {
        public int Count
        {
            get { return this.Items.Count;}
        }

        public int Add(ToolBarButton item)
        {
            return Items.Add(item);
        }

        public ToolBarButton this[int i]
        {
            get
            {
            return Items[i] as ToolBarButton;
            }
            set
            {
                //Set the index at position i to value.  
                Items[i] = value;
            }
        }

    }


}
