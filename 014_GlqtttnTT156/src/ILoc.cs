using System;

namespace GlqtttnTT156
{
    // The filter windows' common surface, as StartUp uses it (no part declares ILoc).
    public interface ILoc
    {
        StartUp XuLy { get; set; }
        bool isFirstLoad { get; set; }
        bool IsOk { get; set; }
        string AdvanceFilter { get; }
        string Ma_dvcs { get; set; }
        DateTime Tu_ngay { get; set; }
        DateTime Den_ngay { get; set; }
        bool Doanh_nghiep { get; set; }
        bool Phu_thuoc { get; set; }
        bool Lien_ket { get; set; }
        int So_lan { get; set; }
        string Gia_han { get; set; }
        void SetFirstFocus();
    }
}
