using System.Collections.Generic;

namespace SmcbnvLib
{
    /// <summary>
    /// The items of one kind ("CB", "NV", "CT", "DK", "1LAN") that Notify shows as one group.
    /// </summary>
    public class NotifyList
    {
        public NotifyList(string loai)
        {
            Loai = loai;
            Items = new List<ICbnv>();
        }

        public string Loai { get; private set; }

        public List<ICbnv> Items { get; private set; }

        public int Count { get { return Items.Count; } }
    }
}
