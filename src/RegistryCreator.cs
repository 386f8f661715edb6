/*
 * Creates registry keys and writes registry values from text in the .reg file style, calling the
 * native registry API directly instead of the managed Registry classes. A full key path such as
 * "HKEY_CURRENT_USER\Software\App" is split into a predefined hive handle and a relative subkey
 * path, and both public operations start from that split. A value is parsed from its text form
 * into a RegistryValueKind and raw bytes, then written with RegSetValueEx. SetValue only opens the
 * key and does not create it, so callers need CheckAndCreateKey on the same path first. Each
 * native call goes through a wrapper that picks coredll.dll on Windows CE and advapi32.dll
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Win32; // <-- to infer RegistryValueKind

namespace MobiReg
{
    internal static class RegistryCreator
    {
        /// <summary>
        /// A path holding only the hive name, such as "HKEY_USERS", has no subkey part, so nothing
        /// is created. A path whose prefix matches no known hive makes GetHivePointer throw before
        /// anything is opened.
        /// </summary>
        public static void CheckAndCreateKey(string fullKeyPath)
        {
            // find the hive to use
            IntPtr hivePtr = GetHivePointer(fullKeyPath);
            string keyPath = GetKeyPath(fullKeyPath);
            if (keyPath is null)
                return; // no need to create anything, the hive by itself will do

            // try to create the key and all the necessary subkeys
            if (!CheckAndCreateKey(hivePtr, keyPath))
                throw new InvalidOperationException(string.Format(
                    "Cannot create key \"{0}\".", fullKeyPath
                    ));
        }

        /// <summary>
        /// First tries to open the whole path for reading and stops there if it exists. Otherwise
        /// it walks the path one segment at a time, creating each segment under the handle of the
        /// previous one. Creating an existing segment just opens it, so mixed existing and missing
        /// parts work. A native failure throws with the error code instead of returning false.
        /// </summary>
        private static bool CheckAndCreateKey(IntPtr hivePtr, string keyPathOriginal)
        {
            IntPtr rkey = IntPtr.Zero;

            try
            {
                uint resultSelf = NativeMethods.RegOpenKeyEx(hivePtr, keyPathOriginal, IntPtr.Zero, NativeMethods.KEY_READ, out rkey);
                if (resultSelf == NativeMethods.ERROR_SUCCESS)
                    return true;

                // "Software\App\Settings" becomes three segments, created as Software under the
                // hive, App under Software, and Settings under App.
                string[] keys = keyPathOriginal.Split('\\');
                // Every handle created along the way is kept here, because each one is still
                // needed as the parent of the next segment until the loop ends.
                Stack<IntPtr> rkeyParents = new Stack<IntPtr>();
                IntPtr ptrParent = hivePtr;
                try
                {
                    for (int i = 0; i < keys.Length; ++i)
                    {
                        IntPtr rkeyOwn = IntPtr.Zero;

                        // Class, options, access mask, security attributes and disposition are all
                        // passed as zero.
                        uint resultOwn = NativeMethods.RegCreateKeyEx(ptrParent,
                            keys[i],
                            IntPtr.Zero,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            out rkeyOwn,
                            IntPtr.Zero
                            );
                        if (resultOwn != NativeMethods.ERROR_SUCCESS)
                            throw new InvalidOperationException(
                                string.Format("Error ({0}) creating key \"{1}\".", resultOwn, keyPathOriginal));

                        rkeyParents.Push(rkeyOwn);
                        // The newly opened key becomes the parent for the next segment.
                        ptrParent = rkeyOwn;
                    }
                }
                finally
                {
                    // go backwards in the loop, closing the keys, doesn't matter if we are successfull or not
                    while (rkeyParents.Count > 0)
                        NativeMethods.RegCloseKey(rkeyParents.Pop());
                }
            }
            finally
            {
                // Closes the handle from the first open attempt, including when that attempt
                // succeeded and the method returned early.
                if (rkey != IntPtr.Zero)
                    NativeMethods.RegCloseKey(rkey);
            }
            return true;
        }

        /// <summary>
        /// Matches the hive name as a case-insensitive prefix of the full path, so
        /// "hkey_local_machine\Software" maps to HKEY_LOCAL_MACHINE. Only these four hives are
        /// recognised; any other prefix throws.
        /// </summary>
        public static IntPtr GetHivePointer(string fullKeyPath)
        {
            if (fullKeyPath.StartsWith("HKEY_CLASSES_ROOT", StringComparison.OrdinalIgnoreCase))
                return NativeMethods.HKEY_CLASSES_ROOT;
            else if (fullKeyPath.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
                return NativeMethods.HKEY_CURRENT_USER;
            else if (fullKeyPath.StartsWith("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
                return NativeMethods.HKEY_LOCAL_MACHINE;
            else if (fullKeyPath.StartsWith("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
                return NativeMethods.HKEY_USERS;

            throw new InvalidOperationException(String.Format(
                "Cannot determine hive for key \"{0}\".", fullKeyPath
                ));
        }

        /// <summary>
        /// Returns everything after the first backslash, so "HKEY_CURRENT_USER\Software\App" yields
        /// "Software\App". It returns null when there is no backslash, or when the path starts with
        /// one.
        /// </summary>
        public static string GetKeyPath(string fullKeyPath)
        {
            int sepPos = fullKeyPath.IndexOf('\\');
            if (sepPos > 0)
                return fullKeyPath.Remove(0, sepPos + 1);
            else
                return null;
        }

        /// <summary>
        /// The prefix of valueString chooses the type. A quoted string becomes a NUL-terminated
        /// UTF-16 string, "hex:" becomes binary, and "dword:" becomes a 32-bit number. "hex(b):",
        /// "hex(7):" and "hex(2):" become QWord, MultiString and ExpandString, and their bytes are
        /// written exactly as listed. Anything else throws before the registry is touched.
        /// </summary>
        public static void SetValue(string fullKeyPath, string valueName, string valueString)
        {
            byte[] bytes;
            RegistryValueKind type;

            if (valueString.StartsWith("\"") && valueString.EndsWith("\""))
            {
                type = RegistryValueKind.String;
                // The surrounding quotes are removed and a terminating NUL is added. For example
                // "\"abc\"" becomes "abc\0", which is 8 bytes in UTF-16.
                bytes = System.Text.Encoding.Unicode.GetBytes(valueString.Substring(1, valueString.Length - 2) + "\0");
            }
            else if (valueString.StartsWith("hex:"))
            {
                type = RegistryValueKind.Binary;
                bytes = DecodeBytes(valueString.Substring("hex:".Length));
            }
            else if (valueString.StartsWith("dword:"))
            {
                type = RegistryValueKind.DWord;
                // The eight hex digits are read as text, most significant byte first, and then
                // stored in reverse as little-endian. For "dword:0000012c" this gives bytes 2c 01
                // 00 00, which is 300. Fewer than eight digits make Substring throw.
                byte byte3 = byte.Parse(valueString.Substring("dword:".Length + 0, 2), System.Globalization.NumberStyles.HexNumber);
                byte byte2 = byte.Parse(valueString.Substring("dword:".Length + 2, 2), System.Globalization.NumberStyles.HexNumber);
                byte byte1 = byte.Parse(valueString.Substring("dword:".Length + 4, 2), System.Globalization.NumberStyles.HexNumber);
                byte byte0 = byte.Parse(valueString.Substring("dword:".Length + 6, 2), System.Globalization.NumberStyles.HexNumber);

                bytes = new byte[] { byte0, byte1, byte2, byte3 };
            }
            else if (valueString.StartsWith("hex(b):"))
            {
                type = RegistryValueKind.QWord;
                // Comma-separated hex bytes are written unchanged, so the caller supplies the byte
                // order and any string terminators themselves.
                bytes = DecodeBytes(valueString.Substring("hex(b):".Length));
            }
            else if (valueString.StartsWith("hex(7):"))
            {
                type = RegistryValueKind.MultiString;
                bytes = DecodeBytes(valueString.Substring("hex(7):".Length));
            }
            else if (valueString.StartsWith("hex(2):"))
            {
                type = RegistryValueKind.ExpandString;
                bytes = DecodeBytes(valueString.Substring("hex(2):".Length));
            }
            else
            {
                throw new InvalidOperationException(string.Format(
                    "Cannot parse value \"{0}\".", valueString
                    ));
            }

            IntPtr hivePtr = GetHivePointer(fullKeyPath);
            string keyPath = GetKeyPath(fullKeyPath);

            IntPtr rkey = IntPtr.Zero;
            try
            {
                // The key has to exist already, because it is only opened here and not created.
                uint result = NativeMethods.RegOpenKeyEx(hivePtr, keyPath, IntPtr.Zero, NativeMethods.KEY_READ | NativeMethods.KEY_WRITE, out rkey);
                // The value is written only when the key opens with both read and write access;
                // otherwise the error is thrown.
                if (result == NativeMethods.ERROR_SUCCESS)
                {
                    // The byte count comes from the array, so the NUL added for strings is part of
                    // the stored data.
                    result = NativeMethods.RegSetValueEx(rkey, valueName, IntPtr.Zero, type, bytes, bytes.Length);
                    if (result != NativeMethods.ERROR_SUCCESS)
                        throw new InvalidOperationException(string.Format(
                            "Cannot write value name \"{0}\" at key \"{1}\".",
                            valueName, fullKeyPath
                            ));
                }
                else
                    throw new InvalidOperationException(string.Format(
                        "Error ({0}) opening key \"{1}\".", result, fullKeyPath
                        ));
            }
            finally
            {
                if (rkey != IntPtr.Zero)
                    NativeMethods.RegCloseKey(rkey);
            }
        }

        /// <summary>
        /// Splits on commas, trims each piece and skips empty pieces, so "01, ff,,0a," yields
        /// {0x01, 0xff, 0x0a}. A piece that is not hex, or is larger than ff, makes byte.Parse
        /// throw.
        /// </summary>
        private static byte[] DecodeBytes(string hexValues)
        {
            List<byte> values = new List<byte>();
            foreach (string bytesSplit in hexValues.Split(','))
            {
                string bs = bytesSplit.Trim();
                if (bs.Length > 0)
                    values.Add(byte.Parse(bs, System.Globalization.NumberStyles.HexNumber));
            }
            return values.ToArray();
        }

        /// <summary>
        /// Each native registry function is declared twice, once for coredll.dll on Windows CE and
        /// once for advapi32.dll on desktop Windows. The wrappers below check the platform on every
        /// call. Because P/Invoke binds an entry point at its first call, only the library for the
        /// current platform is ever loaded.
        /// </summary>
        private static class NativeMethods
        {
            internal const UInt32 ERROR_SUCCESS = 0;
            internal const UInt32 ERROR_NO_MORE_ITEMS = 0x103;

            /// <summary>
            /// Access masks for RegOpenKeyEx. SetValue combines both of them with a bitwise OR.
            /// </summary>
            internal const Int32 KEY_READ = 0x20019;
            internal const Int32 KEY_WRITE = 0x20006;

            //
            // symbol (pseudo) handles
            // 
            internal static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((Int32)0x80000000));
            /// <summary>
            /// The predefined hive handle values are larger than Int32.MaxValue. They are therefore
            /// cast unchecked to Int32 before being wrapped in an IntPtr.
            /// </summary>
            internal static IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((Int32)0x80000001));
            internal static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((Int32)0x80000002));
            internal static IntPtr HKEY_USERS = new IntPtr(unchecked((Int32)0x80000003));

            [DllImport("coredll.dll", CharSet = CharSet.Unicode, EntryPoint="RegCloseKey")]
            internal static extern UInt32 WinCERegCloseKey(IntPtr hKey);

            [DllImport("coredll.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyEx")]
            internal static extern UInt32 WinCERegOpenKeyEx(IntPtr hKey, string lpSubKey, IntPtr  ulOptions, Int32 samDesired, out IntPtr phkResult);

            [DllImport("coredll.dll", CharSet = CharSet.Unicode, EntryPoint = "RegSetValueEx")]
            internal static extern UInt32 WinCERegSetValueEx(IntPtr hKey, string lpValueName, IntPtr Reserved, RegistryValueKind dwType, byte[] lpData, Int32 cbData);

            [DllImport("coredll.dll", CharSet = CharSet.Unicode, EntryPoint = "RegCreateKeyEx")]
            internal static extern UInt32 WinCERegCreateKeyEx(IntPtr hKey, string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint="RegCloseKey")]
            internal static extern UInt32 Win32RegCloseKey(IntPtr hKey);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint="RegOpenKeyEx")]
            internal static extern UInt32 Win32RegOpenKeyEx(IntPtr keyBase, string keyName, IntPtr reserved, Int32 access, out IntPtr keyHandle);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegSetValueEx")]
            internal static extern UInt32 Win32RegSetValueEx(IntPtr hKey, string lpValueName, IntPtr Reserved, RegistryValueKind dwType, byte[] lpData, Int32 cbData);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegCreateKeyEx")]
            internal static extern UInt32 Win32RegCreateKeyEx(IntPtr hKey, string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition);

            internal static UInt32 RegCloseKey(IntPtr hKey)
            {
                // On Windows CE the coredll.dll export is used, and on every other platform the
                // advapi32.dll export is used. The same test is repeated in each wrapper below.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    return WinCERegCloseKey(hKey);
                else
                    return Win32RegCloseKey(hKey);
            }

            internal static UInt32 RegOpenKeyEx(IntPtr hKey, string lpSubKey, IntPtr ulOptions, Int32 samDesired, out IntPtr phkResult)
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    return WinCERegOpenKeyEx(hKey, lpSubKey, ulOptions, samDesired, out phkResult);
                else
                    return Win32RegOpenKeyEx(hKey, lpSubKey, ulOptions, samDesired, out phkResult);
            }

            internal static UInt32 RegSetValueEx(IntPtr hKey, string lpValueName, IntPtr Reserved, RegistryValueKind dwType, byte[] lpData, Int32 cbData)
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                else
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
            }

            /// <summary>
            /// The access mask is typed as IntPtr here, unlike in RegOpenKeyEx, and
            /// CheckAndCreateKey passes it as zero.
            /// </summary>
            internal static UInt32 RegCreateKeyEx(IntPtr hKey, string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition)
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    return WinCERegCreateKeyEx(hKey, lpSubKey, Reserved, lpClass, dwOptions, samDesired, lpSecurityAttributes, out phkResult, lpdwDisposition);
                else
                    return Win32RegCreateKeyEx(hKey, lpSubKey, Reserved, lpClass, dwOptions, samDesired, lpSecurityAttributes, out phkResult, lpdwDisposition);
            }
        }
    }
}
