/*
 * Plain string fields hold one line of an invoice. InvDetail carries an array of these in hdhhdvu,
 * so numeric values stay as text for callers to parse.
 */
namespace SOImexInv.JData
{


    public class InvCt
    {
        public string idhdon;
        public string stt;
        public string dgia;
        public string dvtinh;
        public string ltsuat;
        public string sluong;
        public string stbchu;
        public string stckhau;
        public string tchat;
        public string ten;
        public string thtcthue;
        public string thtien;
        public string nbten;
        public string tlckhau;
        public string tsuat;
        public string tthue;
    }

}
