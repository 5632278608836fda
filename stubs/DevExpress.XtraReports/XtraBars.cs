// Stand-in for DevExpress XtraBars (bar manager, bars, bar items), written for this project because the
// DevExpress libraries are not available here. Only what the project's code uses; bars are not drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.XtraBars
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; private set; }
        public BarItemLink Link { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarManager
    {
        public BarManager() { Bars = new Bars(); }
        public Bars Bars { get; private set; }
        public List<BarItem> Items { get; } = new List<BarItem>();
    }

    public class BarItem
    {
        public BarItem(BarManager manager, string caption)
        {
            Manager = manager;
            Caption = caption;
            if (manager != null) manager.Items.Add(this);
        }
        public BarManager Manager { get; private set; }
        public string Caption { get; set; }
        public event ItemClickEventHandler ItemClick;

        // Raises ItemClick as a click on the item (or on one of its links) does.
        public void PerformClick(BarItemLink link = null) { ItemClick?.Invoke(this, new ItemClickEventArgs(this, link)); }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    // One appearance of an item on a bar.
    public class BarItemLink
    {
        internal BarItemLink(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    public class BarItemLinkCollection : IEnumerable<BarItemLink>
    {
        readonly List<BarItemLink> links = new List<BarItemLink>();
        public int Count { get { return links.Count; } }
        public BarItemLink this[int index] { get { return links[index]; } }
        public BarItemLink Add(BarItem item) { return Insert(links.Count, item); }
        public BarItemLink Insert(int index, BarItem item)
        {
            var link = new BarItemLink(item);
            links.Insert(index, link);
            return link;
        }
        public IEnumerator<BarItemLink> GetEnumerator() { return links.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return links.GetEnumerator(); }
    }

    public class Bar
    {
        public Bar(BarManager manager, string barName)
        {
            Manager = manager;
            BarName = barName;
            if (manager != null) manager.Bars.Add(this);
        }
        public BarManager Manager { get; private set; }
        public string BarName { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
    }

    public class Bars : IEnumerable<Bar>
    {
        readonly List<Bar> bars = new List<Bar>();
        internal Bars() { }
        public int Count { get { return bars.Count; } }
        public Bar this[int index] { get { return bars[index]; } }
        internal void Add(Bar bar) { bars.Add(bar); }
        public IEnumerator<Bar> GetEnumerator() { return bars.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return bars.GetEnumerator(); }
    }
}
