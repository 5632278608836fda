/*
 * InvDetail groups an invoice's identifying strings with its InvCt lines and an array of PhiDetail
 * entries, each a tlphi and tphi string pair.
 */
namespace SOImexInv.JData
{
    public class PhiDetail
    {
        public string tlphi;

        public string tphi;

    }

    public class InvDetail
    {
        public string id;

        public string nbmst;

        public string khmshdon;

        public string khhdon;

        public string shdon;

        public InvCt[] hdhhdvu;
        public PhiDetail[] thttlphi;

    }
}
