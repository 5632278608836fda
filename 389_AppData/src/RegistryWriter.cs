using System;
using Microsoft.Win32;

namespace App.Data
{
    /// <summary>
    /// The tool's settings in the current user's registry (HKCU\Software\AppData): the patch
    /// version last installed ("Dir Name"), the folder holding the PatchMaster folder, the master
    /// path of this PC and whether the programs marked optional run (Enabled).
    /// </summary>
    internal static class RegistryWriter
    {
        private const string KeyPath = @"Software\AppData";

        internal static string ReadValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? "" : value.ToString();
            }
        }

        internal static void WriteValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value ?? "");
            }
        }

        internal static bool Enabled
        {
            get { return ReadValue("Enabled").Trim() == "1"; }
        }

        internal static string PatchMasterFolder
        {
            get { return ReadValue("PatchMasterFolder"); }
        }

        internal static string PatchMasterPath
        {
            get { return ReadValue("PatchMasterPath"); }
        }
    }
}
