using System;

namespace GlqtttnTT80
{
    /// <summary>
    /// What StartUp reads from its three filter windows (GlqtttnTT156Loc, GlqtttnTT156PLLoc,
    /// GlqtttnTT156TTLoc).
    /// </summary>
    public interface ILoc
    {
        StartUp XuLy { get; set; }
        bool IsOk { get; }
        bool isFirstLoad { get; set; }
        void SetFirstFocus();
        string Ma_dvcs { get; }
        DateTime Tu_ngay { get; }
        DateTime Den_ngay { get; }
        bool Doanh_nghiep { get; }
        bool Phu_thuoc { get; }
        bool Lien_ket { get; }
        int So_lan { get; }
        string Gia_han { get; }
        string AdvanceFilter { get; }
    }
}
