// The cancellation record (so_bb, ngay_bb, ly_do) entered before a Misa invoice is destroyed; from
// the twin e-invoice library EVROTRO (068_EVROTRO/src/DestroyInfo.cs). 398_INSocthda loads it,
// CALMEVIA.UpdateDestroyInfo(HL) sends and resets it.
using System;
using System.Data;

namespace CALMEVIA
{
    public class DestroyInfo
    {
        public static DataTable HuyTB;
        public static void Load(string _so_bb, Object _ngay_bb, string _ly_do)
        {

            if (FA11Einvoice.EInfo.Partner == 4)
            {
                HuyTB = new DataTable();
                HuyTB.Columns.Add(new DataColumn("so_bb"));
                HuyTB.Columns.Add(new DataColumn("ngay_bb", typeof(Object)));
                HuyTB.Columns.Add(new DataColumn("ly_do"));
                HuyTB.Rows.Add(HuyTB.NewRow());
                HuyTB.Rows[0]["so_bb"] = _so_bb;
                HuyTB.Rows[0]["ngay_bb"] = _ngay_bb;
                HuyTB.Rows[0]["ly_do"] = _ly_do;

            }
        }
        public static void Reset()
        { 
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                if (IsExistInfo())
                {
                    HuyTB.Rows[0]["so_bb"] = string.Empty;
                    HuyTB.Rows[0]["ngay_bb"] = DBNull.Value;
                    HuyTB.Rows[0]["ly_do"] = string.Empty;
                }
            
            }
        }
        public static bool IsExistInfo()
        { 
            if(FA11Einvoice.EInfo.Partner == 4){
                    if(HuyTB != null)
                    {
                        if(HuyTB.Rows[0]["so_bb"].ToString().Trim() != "" ||   HuyTB.Rows[0]["ngay_bb"].ToString().Trim() != "" || HuyTB.Rows[0]["ly_do"].ToString().Trim() != "")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
