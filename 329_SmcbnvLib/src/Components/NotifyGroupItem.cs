using System.Windows.Controls;

namespace SmcbnvLib.Components
{
    /// <summary>
    /// One group of the notify panel: an optional header (the kind's group name) above the
    /// group's buttons. Loai is the kind of the group.
    /// </summary>
    public class NotifyGroupItem : HeaderedContentControl
    {
        public string Loai { get; set; }
    }
}
