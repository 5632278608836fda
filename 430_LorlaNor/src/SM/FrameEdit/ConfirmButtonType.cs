namespace LorlaNor.SM.FrameEdit
{
    /// <summary>
    /// The button sets an edit window gives its ConfirmGridView (ButtonType): OK alone, the one
    /// button that closes a window opened only to view a record.
    /// </summary>
    public static class ConfirmButtonType
    {
        public const int OK = 1;
    }
}
