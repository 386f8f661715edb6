/*
 * Keeps three boolean options as DWORD values under one key in HKEY_CURRENT_USER. Each getter
 * opens the key read-only and reads its value fresh, and each setter creates the key if it is
 * missing and writes 1 or 0.
 */
using System;
using Microsoft.Win32;


namespace MobiReg {
    /// <summary>
    /// Options kept between runs in HKEY_CURRENT_USER\Software\MobiReg.
    /// </summary>
    static class Settings {

        private const string KeyPath = @"Software\MobiReg";

        public static bool ShowExit {
            get { return GetBool("ShowExit", false); }
            set { SetBool("ShowExit", value); }
        }

        public static bool ShowPreview {
            get { return GetBool("ShowPreview", true); }
            set { SetBool("ShowPreview", value); }
        }

        public static bool AlwaysEdit {
            get { return GetBool("AlwaysEdit", false); }
            set { SetBool("AlwaysEdit", value); }
        }

        private static bool GetBool(string name, bool defaultValue) {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath)) {
                // With no key yet, every option reads as its default.
                object value = (key != null) ? key.GetValue(name) : null;
                // A missing value, or one that isn't an int, gives the default. Any nonzero int
                // counts as true.
                return (value is int) ? ((int)value != 0) : defaultValue;
            }
        }

        private static void SetBool(string name, bool value) {
            // CreateSubKey opens the key for writing, or creates it first if it doesn't exist.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) {
                key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
            }
        }

    }
}
