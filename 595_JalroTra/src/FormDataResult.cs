namespace JalroTra
{
    /// <summary>
    /// How a FormData window ended. A window closed without setting FormData.Result reports
    /// Cancel, the default of the property.
    /// </summary>
    public enum FormDataResult
    {
        Ok,
        Cancel
    }
}
