namespace TalraLix
{
    /// <summary>
    /// Structure properties of all languages you want to support.
    /// </summary>
    public struct Languages
    {
        /// <summary>
        /// DEFAULT picks each caption's design-time text. Any value other than DEFAULT or ENGLISH
        /// picks the Vietnamese column.
        /// </summary>
        public const string DEFAULT = "[Default]";
        public const string VIETNAMESE = "V";
        public const string ENGLISH = "E";
        public static string[] ToList()
        {
            return new string[] { Languages.DEFAULT, Languages.VIETNAMESE, Languages.ENGLISH };
        }
    }
}
