/*
 * Reformats a browse layout string in which '|' separates groups, ';' separates field specs within
 * a group, and ':' separates the parts of a spec, the first part being the field name. Each spec
 * is split, adjusted by GetFieldFormat and joined back with the same separator, so only the width
 * parts change.
 */
using System;
using System.Linq;

namespace ToolEditCommand
{
	internal class StringBrowseHelper
	{
		public static string GetBrowseFormat(string strbrowse)
		{
			if (string.IsNullOrEmpty(strbrowse)) return strbrowse;
			var list = strbrowse.Split('|').Select(x =>
			{
				if (string.IsNullOrEmpty(x)) return x;
				var fieldArr = x.Split(';');
				var lstfield = fieldArr.Select(f => GetFieldFormat(f)).ToArray();
				return string.Join(";", lstfield);
			}).ToArray();
			strbrowse = string.Join("|", list);
			return strbrowse;
		}

		public static string GetFieldFormat(string strbrowse)
		{
			if (string.IsNullOrEmpty(strbrowse)) return strbrowse;
			var arrField = strbrowse.Split(':');
			var fieldname = arrField[0];
			// For example, "ten_kh:200" becomes "ten_kh:250", while a name that matches no rule
			// comes back unchanged.
			if (fieldname.StartsWith("ten_") || fieldname.StartsWith("dien_giai") || fieldname.StartsWith("ghi_chu"))
			{
				SetWidth(arrField, 250);
			}
			else if (fieldname.StartsWith("ngay_"))
			{
				SetWidth(arrField, 80);
			}
			else if (fieldname.StartsWith("tien_"))
			{
				SetWidth(arrField, 130);
			}
			else
			{
				switch (fieldname)
				{
					case "stt":
						SetWidth(arrField, 45);
						break;
				}
			}
			return string.Join(":", arrField);
		}

		private static void SetWidth(string[] lst, int width)
		{
			for (int i = 1; i < lst.Length; i++)
			{
				string x = lst[i];
				// Index 0, the name, is never changed, and parts containing "=" are kept even if
				// they are numeric.
				if (x.Contains("=")) continue;
				if (DalnoLio.Sys.Data.TryToInt(lst[i]) > 0)
				{
					lst[i] = width.ToString();
				}
			}
		}
	}
}
