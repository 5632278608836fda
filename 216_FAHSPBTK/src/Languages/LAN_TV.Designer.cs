namespace FAHSPBTK.Languages
{
    public class LAN_TV
    {
        #region pro alert

        public string v001;
        public string v002;
        public string v003;
        public string v004;
        public string v005;

        #endregion

        #region txt value 

        #endregion

        #region mesage

        public string v010;
        public string v011;
        public string v012;
        public string v013;
        public string v014;
        public string v015;
        public string v016;
        public string v017;
        public string v018;
        public string v019;
        public string v020;
        public string v021;
        public string v022;
        public string v023;
        public string v024;
        public string v025;
        public string v026;
        public string v027;
        public string v028;
        public string v029;
        public string v030;
        public string v031;
        public string v032;
        public string v033;
        public string v034;
        public string v035;
        public string v036;
        public string v037;
        public string v038;
        public string v039;
        public string v040;
        public string v041;
        public string v042;
        public string v043;
        public string v044;
        public string v045;
        public string v046;
        public string v047;
        public string v048;
        public string v049;
        public string v050;

        #endregion
    }
}
