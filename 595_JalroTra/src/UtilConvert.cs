namespace JalroTra
{
    /// <summary>Converters for bindings in XAML ({x:Static Sm:UtilConvert.Value}).</summary>
    public static class UtilConvert
    {
        /// <summary>Passes the value through unchanged (ConverterValue).</summary>
        public static readonly ConverterValue Value = new ConverterValue();
    }
}
