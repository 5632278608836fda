using System.Drawing.Imaging;

namespace ToolEditCommand.FloodFill
{
    //// Khai báo kiểu cho delegate
    public delegate void UpdateScreenDelegate(ref int x, ref int y);
}
