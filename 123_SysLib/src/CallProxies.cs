// Stand-ins for the numbered and hashed call proxies that SysLib calls through (InstanceHolder066,
// InstanceHolder088, InstanceHolder117, MachineInfo, ElmCache and two classes known only by a hash).
// The obfuscator generated them and none of them is in the source tree, so what they call is unknown.
// Each one has only the signature SysLib's callers need, and every member throws NotSupportedException:
// code that reaches one stops there.
using System;

namespace App
{
    internal static class InstanceHolder066
    {
        internal static string c24ce759bf1eaf53259751f9c9accb0ea() { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class InstanceHolder088
    {
        internal static void Invoke(SysLib.SysObject owner) { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class InstanceHolder117
    {
        internal static object c992c36301228ca5fa2a71a1c88476efa(SysLib.SysObject owner, string name) { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class MachineInfo
    {
        internal static object c24ce759bf1eaf53259751f9c9accb0ea() { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class ElmCache
    {
        internal static string c992c36301228ca5fa2a71a1c88476efa(object value) { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class c106ac3e934d835aa361bb0b6c6662a44
    {
        internal static string c992c36301228ca5fa2a71a1c88476efa(string value) { throw new NotSupportedException("the call proxy is not part of the source"); }
    }

    internal static class c36e74b82aceee01a98e093870ab72ace
    {
        internal static object c992c36301228ca5fa2a71a1c88476efa(object value) { throw new NotSupportedException("the call proxy is not part of the source"); }
    }
}
