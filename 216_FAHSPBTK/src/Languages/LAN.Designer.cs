namespace FAHSPBTK.Languages
{
    #region LAN

    public class LAN
    {
        private LAN_V v_Language;

        public LAN()
        {
            v_Language = new LAN_V();
        }

        public string Get(int id)
        {
            string funcvalue = "";

            funcvalue = v_Language.array[id];

            return funcvalue;
        }
    }

    #endregion
}
