/*
 * Shows the user dialog seeded with semicolon-separated names and returns the names checked when
 * it closes.
 */
using System;
using System.Collections.Generic;

namespace SmDialogs
{
    public sealed class Func
    {
        public static string GetUserNames(string users)
        {
            List.UserDialog dl = new SmDialogs.List.UserDialog();
            dl.UserNames = users;
            dl.ShowDialog();
            return dl.UserNames;
        }
    }
}
