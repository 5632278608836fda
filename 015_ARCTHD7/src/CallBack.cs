// Written for 015_ARCTHD7 from its caller FrmARCTHD7.xaml.cs:761-913 (using Sm.Web.Report; no part holds the
// namespace): the follow-up of a saved invoice run on its own thread, as 058_ARCTHDS's ExAPI does it: creates the
// receipt the user asked for (the form's CreatePT1 with the row it filled) and posts the invoice named by _stt_rec1
// (the form's Post, telling the posting procedure whether a receipt goes with it), as 058's ExAPI takes stt_rec.
using System;
using System.Data;
using SmErrorLib;

namespace Sm.Web.Report
{
    public class CallBack
    {
        public ARCTHD7.FrmARCTHD7 form;
        public bool _createPT1;
        public string newstt_recPt1;
        public string _stt_rec1;
        public DataTable dt;

        public void _callpt()
        {
            try
            {
                if (_createPT1 && dt != null && dt.Rows.Count > 0)
                    form.CreatePT1(dt);
                form.Post(_createPT1 ? 1 : 0, _stt_rec1);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
