namespace App.Data
{
    /// <summary>
    /// The tool's shared state: Status is the state of the running upgrade, which the scan checks
    /// before each file and the Stop button changes.
    /// </summary>
    internal static class Gobj
    {
        internal static string Status { get; set; }
    }
}
