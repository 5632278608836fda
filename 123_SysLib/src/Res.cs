/*
 * Holds one shared static table mapping integer ids to strings: SetValue adds or overwrites an
 * entry, and GetValue reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SysLib
{
	public sealed class Res
	{
		internal const byte KindOne = 1;
		internal const byte KindTwo = 2;
		internal const int BaseId = 1001;
		private Res()
		{
		}
		private static Dictionary<int, string> values = new Dictionary<int, string>();
		public static void SetValue(int id, string value)
		{
			if (values.Keys.Contains(id)) values[id] = value; else values.Add(id, value);
		}
		internal static string GetValue(int id)
		{
			// Unknown ids yield an empty string rather than an exception.
			if (values.Keys.Contains(id)) return values[id]; else return "";
		}
	}
}
