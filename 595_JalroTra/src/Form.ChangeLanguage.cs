namespace JalroTra
{
    public partial class Form
    {
        /// <summary>
        /// Translates the window again in its DisplayLanguage, as it is when it loads (the modules call it
        /// after changing captions in code).
        /// </summary>
        public void ChangeLanguage()
        {
            ChangeLanguage(DisplayLanguage);
        }
    }
}
