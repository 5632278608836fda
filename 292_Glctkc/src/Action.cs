/*
 * An internal enumeration of actions with explicit, non-sequential numeric values.
 */
using System;

namespace Glctkc
{
    internal enum Action
    {
        Post = 4,
        Delete = 8,
        Print = 7

    }
}
