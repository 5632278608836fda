/*
 * Declares eleven static tables that map a string name to an int index. Each field starts null
 * until it is assigned, so a lookup before assignment throws NullReferenceException.
 */
using System.Collections.Generic;

internal class ColumnIndexTables
{
    internal static Dictionary<string, int> ColumnIndexesA;

    internal static Dictionary<string, int> ColumnIndexesB;

    internal static Dictionary<string, int> ColumnIndexesC;

    internal static Dictionary<string, int> ColumnIndexesD;

    internal static Dictionary<string, int> ColumnIndexesE;

    internal static Dictionary<string, int> ColumnIndexesF;

    internal static Dictionary<string, int> ColumnIndexesG;

    internal static Dictionary<string, int> ColumnIndexesH;

    internal static Dictionary<string, int> ColumnIndexesI;

    internal static Dictionary<string, int> ColumnIndexesJ;

    internal static Dictionary<string, int> ColumnIndexesK;
}
