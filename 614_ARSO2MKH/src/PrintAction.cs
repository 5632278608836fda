/*
 * Enumerates print, preview and PDF output choices, numbered from one.
 */
namespace ARSO2MKH
{
    internal enum PrintAction
    {
        Print = 1,
        Preview = 2,
        PDF = 3,
    }
}
