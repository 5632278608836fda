namespace SmOptions
{
    /// <summary>
    /// One option row of getoptions, as OptionManager.GetData builds it; TabOption's grid shows
    /// Stt, Descript/Descript2 and Value and keeps Name, FormatType, InputMask and Default.
    /// </summary>
    public class Option
    {
        public string Stt { get; set; }
        public string SubSytem { get; set; }
        public decimal Attribute { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Descript { get; set; }
        public string Descript2 { get; set; }
        public string Value { get; set; }
        public string Default { get; set; }
        public string FormatType { get; set; }
        public string InputMask { get; set; }
        public int User_option { get; set; }
        public int Dvcs_option { get; set; }
    }
}
