using System;

namespace SmcbnvLib
{
    /// <summary>
    /// Contract for an icon with a checked state and an optional notify-bar entry with its own
    /// display text.
    /// </summary>
    public interface ICbnv
    {
        #region ICON COMBINING INTERFACE

        /// <summary>
        /// Gets or sets a text of icon to display above
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Get or Sets enable status of icon to display icon enable/disable.
        /// </summary>
        bool IsCheck { get; set; }

        #endregion

        #region NOTIFY ICON INTERFACE

        /// <summary>
        /// Gets a value whether to display or not.
        /// </summary>
        bool IsNotify { get; }

        /// <summary>
        /// Gets or sets a text of BLOCK to display below notify bar.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets text to display on notify bar
        /// </summary>
        string NotifyDisplayText { get; }

        #endregion

        void OnClick(object sender, EventArgs e);

        string this[string name] { get; }
    }
}
