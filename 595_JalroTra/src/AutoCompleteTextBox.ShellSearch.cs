namespace JalroTra
{
    /// <summary>
    /// Members the shell's command box calls (530_Launcher CommandSearchBox and MainWindow): the shell types
    /// into a box of its own, copies the text into this control and drives the search list from there.
    /// </summary>
    public partial class AutoCompleteTextBox
    {
        private bool searchRequired;

        /// <summary>
        /// Selects the whole text of the box.
        /// </summary>
        public void SelectAll()
        {
            TextInOutput.SelectAll();
        }

        /// <summary>
        /// Turns the search on (a letter or digit was typed) or off (focus left the box) for the next
        /// IsSearchER.
        /// </summary>
        public void IsSearchRequire(bool required)
        {
            searchRequired = required;
        }

        /// <summary>
        /// true: while a search is required and the box looks codes up (ShowStyle 0 or 2, LookupMode, not
        /// read-only), starts the search of the text and opens the list, as a letter typed in the box itself
        /// does. false: drops a search that has not run yet.
        /// </summary>
        public void IsSearchER(bool run)
        {
            if (!run)
            {
                stimer.Stop();
                return;
            }
            if (!searchRequired || ShowStyle == 1 || !LookupMode || IsReadOnly)
                return;
            StartSearch();
            IsShowGrid = true;
        }
    }
}
