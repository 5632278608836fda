namespace JalroTra
{
    /// <summary>
    /// The border of a module's main list window (StartupBase.MainFormBorderStyle): Sizable lets
    /// the user resize it, Fixed does not.
    /// </summary>
    public enum FormBorderStyle
    {
        Sizable,
        Fixed
    }
}
