using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace App
{
	public class StyledControl : ViewBase
	{
		public StyledControl()
		{
		}
		protected override object DefaultStyleKey
		{
			get
			{
				// The style key is built from this instance and the table string at offset 1;
				// offset 20 below gives the item container key.
				return BannerSource.Invoke(ServiceProxy122.Invoke(this), StringTable.ReadString(1));
			}
		}
		protected override object ItemContainerDefaultStyleKey
		{
			get
			{
				return BannerSource.Invoke(ServiceProxy122.Invoke(this), StringTable.ReadString(20));
			}
		}
	}

	internal class StringTable
	{
		static internal readonly byte[] Data;
		static StringTable()
		{
			if (Data == null) {
				System.Reflection.Assembly assembly = SingletonHolder49.Invoke();
				System.IO.Stream stream = AnchorHolder.Call(assembly, SingletonHolder07.Invoke(TimerWheel.Call(TraceLog.Call(assembly)), TimerWheel.Call(TraceLog.Call(assembly))));
				Data = StreamBytes.ReadAll(stream);
			}
		}
		/// <summary>
		/// Reads the length-prefixed string stored at the given offset of the table.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		static internal string ReadString(int index)
		{
			int length = 0;
			// The top bits of the first byte choose the prefix size: 0xxxxxxx is one byte,
			// 10xxxxxx two bytes, 11xxxxxx four bytes, big-endian after masking the marker bits.
			// For example 0x81 0x2C gives 0x012C, so 300 bytes follow.
			if ((Data[index] & 0x80) == 0) {
				length = Data[index];
				index += 1;
			} else if ((Data[index] & 0x40) == 0) {
				length = ((Data[index] & ~0x80) << 8);
				length |= Data[index + 1];
				index += 2;
			} else {
				length = ((Data[index] & ~0xC0) << 24);
				length |= (Data[index + 1] << 16);
				length |= (Data[index + 2] << 8);
				length |= Data[index + 3];
				index += 4;
			}
			// A zero length yields an empty string without decoding.
			if (length < 1)
				return string.Empty;
			string text = InstanceHolder071.Call(UrlBuilder.Invoke(), Data, index, length);
			return InstanceHolder090.Invoke(text);
		}
		public StringTable()
		{
		}
	}
}
