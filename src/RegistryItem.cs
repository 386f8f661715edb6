/*
 * Wraps one node of the registry tree (the root, a hive, a key or a value) as a list view entry
 * whose label and icon index follow from the node's kind. The kind is not stored; it comes from
 * which of hive handle, key path and value name are set, and most operations check it first. The
 * root lists the four hives, while hives and keys list their subkeys and values through a nested
 * class that picks the Windows CE or desktop registry library on each call. Values are read and
 * written as typed objects or as editable text, and a new value can live only in memory until its
 * first write. The native operations open their key by path, work on it and close the handle in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Globalization;

namespace MobiReg
{
    /// <summary>
    /// Items form a tree through Parent. IComparable lets List.Sort in GetSubitems put keys before
    /// values and order each group by name.
    /// </summary>
    class RegistryItem : ListViewItem, IComparable<RegistryItem>
    {
        /// <summary>
        /// The item whose GetSubitems or CreateNewKey call built this one, or null for the root.
        /// Delete reads it to find the key that holds a subkey.
        /// </summary>
        RegistryItem _parent;
        /// <summary>
        /// One of the four predefined hive handles, or zero for the root. It is never a handle
        /// opened by this class, so it is never closed.
        /// </summary>
        private IntPtr _hivePtr;
        /// <summary>
        /// Backslash-separated path below the hive, without the hive name. It is null for the root
        /// and hives; values lying directly on a hive get "" instead.
        /// </summary>
        private string _keyPath;
        /// <summary>
        /// Null for every non-value item; "" marks the unnamed default value.
        /// </summary>
        private string _valueName;
        /// <summary>
        /// Unknown for non-values. For values it is the type reported by enumeration or chosen for
        /// a new value, and the Value getter returns null when the stored type no longer matches
        /// it.
        /// </summary>
        private RegistryValueKind _valueKind;
        /// <summary>
        /// True from CreateNewValueDeferred until the first successful write through the Value
        /// setter.
        /// </summary>
        bool _isNewValue = false;

        /// <summary>
        /// The constructor is private, so items come only from RootItem, GetSubitems,
        /// CreateNewValueDeferred and CreateNewKey. All fields are set before the label is chosen
        /// because the Is* checks below read them.
        /// </summary>
        RegistryItem(RegistryItem parent, IntPtr hivePtr, string keyPath, string valueName, RegistryValueKind valueKind)
        {
            this.Parent = parent;
            this.HivePtr = hivePtr;
            this.KeyPath = keyPath;
            this.ValueName = valueName;
            this.ValueKind = valueKind;

            // The root gets an empty label and keeps the default ImageIndex.
            if (this.IsRoot) {
                this.Text = String.Empty;
            } else if (this.IsHive) {
                if (this.HivePtr == NativeMethods.HKEY_CLASSES_ROOT) {
                    this.Text = "HKEY_CLASSES_ROOT";
                } else if (this.HivePtr == NativeMethods.HKEY_CURRENT_USER) {
                    this.Text = "HKEY_CURRENT_USER";
                } else if (this.HivePtr == NativeMethods.HKEY_LOCAL_MACHINE) {
                    this.Text = "HKEY_LOCAL_MACHINE";
                } else if (this.HivePtr == NativeMethods.HKEY_USERS) {
                    this.Text = "HKEY_USERS";
                } else {
                    // A handle outside the four predefined hives gives a null label.
                    this.Text = null;
                }
                this.ImageIndex = 0;// icon
            } else if (this.IsKey) {
                // The label is the last path segment: "Software\\Foo\\Bar" shows as "Bar", and a
                // path with no backslash shows whole. Delete relies on this label naming the key
                // relative to its parent.
                this.Text = this.KeyPath.Split(new char[] { '\\' })[this.KeyPath.Split(new char[] { '\\' }).Length - 1];
                this.ImageIndex = 0;// icon
            } else if (this.IsValueName) {
                // An empty or null name is shown as "(Default)", the same rule SetValueName
                // applies.
                if (String.IsNullOrEmpty(this.ValueName)) {
                    this.Text = "(Default)";
                } else {
                    this.Text = this.ValueName;
                }
                // Each of the six value types has its own icon, 1 to 6. Any other kind leaves
                // ImageIndex at its default.
                switch (this.ValueKind) {
                    case RegistryValueKind.String:
                        this.ImageIndex = 1;// icon
                        break;
                    case RegistryValueKind.Binary:
                        this.ImageIndex = 2;// icon
                        break;
                    case RegistryValueKind.DWord:
                        this.ImageIndex = 3;// icon
                        break;
                    case RegistryValueKind.QWord:
                        this.ImageIndex = 4;// icon
                        break;
                    case RegistryValueKind.MultiString:
                        this.ImageIndex = 5;// icon
                        break;
                    case RegistryValueKind.ExpandString:
                        this.ImageIndex = 6;// icon
                        break;
                }
            }
        }

        /// <summary>
        /// Each registry function is imported twice, once from coredll.dll and once from
        /// advapi32.dll, and the wrappers below choose between them. The query and set overloads
        /// differ only in how the data is marshalled: a pointer for size-only queries, a byte
        /// array, a ref uint, a ref ulong, or a string or StringBuilder. Every function returns a
        /// Win32 error code in which 0 means success.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("coredll.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegCloseKey(IntPtr hKey);
            [DllImport("coredll.dll", EntryPoint = "RegEnumKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int cchName, IntPtr lpReserved, IntPtr lpClass, int lpcClass, IntPtr lpftLastWriteTime);
            [DllImport("coredll.dll", EntryPoint = "RegEnumValue", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcchValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, int lpcbData);
            [DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegOpenKeyEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, IntPtr ulOptions, int samDesired, out IntPtr phkResult);
            [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);
            [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] lpData, ref int lpcbData);
            [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref uint lpData, ref int lpcbData);
            [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref ulong lpData, ref int lpcbData);
            /// <summary>
            /// For each set overload cbData is a byte count that the caller computes; for strings
            /// it includes the terminating null character.
            /// </summary>
            [DllImport("coredll.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpData, int cbData);
            [DllImport("coredll.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPWStr)] string lpData, int cbData);
            [DllImport("coredll.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPArray)] byte[] lpData, int cbData);
            [DllImport("coredll.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref uint lpData, int cbData);
            [DllImport("coredll.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref ulong lpData, int cbData);
            [DllImport("coredll.dll", EntryPoint = "RegDeleteValue", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegDeleteValue(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName);
            [DllImport("coredll.dll", EntryPoint = "RegDeleteKey", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegDeleteKey(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey);
            [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint WinCERegCreateKeyEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition);
            [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegCloseKey(IntPtr hKey);
            [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int cchName, IntPtr lpReserved, IntPtr lpClass, int lpcClass, IntPtr lpftLastWriteTime);
            [DllImport("advapi32.dll", EntryPoint = "RegEnumValue", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcchValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, int lpcbData);
            [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegOpenKeyEx(IntPtr keyBase, [MarshalAs(UnmanagedType.LPWStr)]string keyName, IntPtr reserved, int access, out IntPtr keyHandle);
            [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData);
            [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] lpData, ref int lpcbData);
            [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref uint lpData, ref int lpcbData);
            [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref ulong lpData, ref int lpcbData);
            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpData, int cbData);
            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPWStr)] string lpData, int cbData);
            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPArray)] byte[] lpData, int cbData);
            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref uint lpData, int cbData);
            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref ulong lpData, int cbData);
            [DllImport("advapi32.dll", EntryPoint = "RegDeleteValue", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegDeleteValue(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName);
            [DllImport("advapi32.dll", EntryPoint = "RegDeleteKey", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegDeleteKey(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey);
            [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode)]
            internal static extern uint Win32RegCreateKeyEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition);
            /// <summary>
            /// Every wrapper tests Environment.OSVersion.Platform on each call: on Windows CE it
            /// calls the coredll import, on any other platform the advapi32 one, and it passes the
            /// result through unchanged.
            /// </summary>
            internal static uint RegCloseKey(IntPtr hKey) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegCloseKey(hKey);
                } else {
                    return Win32RegCloseKey(hKey);
                }
            }
            /// <summary>
            /// Class and last-write-time outputs are passed as null. cchName carries the buffer
            /// capacity in characters on entry and the length of the written name on return.
            /// </summary>
            internal static uint RegEnumKey(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int cchName) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegEnumKeyEx(hKey, dwIndex, lpName, ref cchName, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero);
                } else {
                    return Win32RegEnumKeyEx(hKey, dwIndex, lpName, ref cchName, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero);
                }
            }
            /// <summary>
            /// The data pointer and size are passed through; the enumeration in GetSubitems passes
            /// a zero pointer and 0 so that only the name and type come back.
            /// </summary>
            internal static uint RegEnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcchValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, int lpcbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegEnumValue(hKey, dwIndex, lpValueName, ref lpcchValueName, lpReserved, ref lpType, lpData, lpcbData);
                } else {
                    return Win32RegEnumValue(hKey, dwIndex, lpValueName, ref lpcchValueName, lpReserved, ref lpType, lpData, lpcbData);
                }
            }
            internal static uint RegOpenKeyEx(IntPtr hKey, string lpSubKey, IntPtr ulOptions, int samDesired, out IntPtr phkResult) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegOpenKeyEx(hKey, lpSubKey, ulOptions, samDesired, out phkResult);
                } else {
                    return Win32RegOpenKeyEx(hKey, lpSubKey, ulOptions, samDesired, out phkResult);
                }
            }
            /// <summary>
            /// With IntPtr.Zero as data this overload returns only the stored type and its byte
            /// size, which the Value getter uses to size its buffer.
            /// </summary>
            internal static uint RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref int lpcbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, lpData, ref lpcbData);
                } else {
                    return Win32RegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, lpData, ref lpcbData);
                }
            }
            internal static uint RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] lpData, ref int lpcbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, lpData, ref lpcbData);
                } else {
                    return Win32RegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, lpData, ref lpcbData);
                }
            }
            internal static uint RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref uint lpData, ref int lpcbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, ref lpData, ref lpcbData);
                } else {
                    return Win32RegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, ref lpData, ref lpcbData);
                }
            }
            internal static uint RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, ref RegistryValueKind lpType, ref ulong lpData, ref int lpcbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, ref lpData, ref lpcbData);
                } else {
                    return Win32RegQueryValueEx(hKey, lpValueName, lpReserved, ref lpType, ref lpData, ref lpcbData);
                }
            }
            internal static uint RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, StringBuilder lpData, int cbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                } else {
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                }
            }
            internal static uint RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, string lpData, int cbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                } else {
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                }
            }
            internal static uint RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, [MarshalAs(UnmanagedType.LPArray)] byte[] lpData, int cbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                } else {
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, lpData, cbData);
                }
            }
            internal static uint RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref uint lpData, int cbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, ref lpData, cbData);
                } else {
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, ref lpData, cbData);
                }
            }
            internal static uint RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, IntPtr Reserved, RegistryValueKind dwType, ref ulong lpData, int cbData) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegSetValueEx(hKey, lpValueName, Reserved, dwType, ref lpData, cbData);
                } else {
                    return Win32RegSetValueEx(hKey, lpValueName, Reserved, dwType, ref lpData, cbData);
                }
            }
            internal static uint RegDeleteValue(IntPtr hKey, string lpValueName) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegDeleteValue(hKey, lpValueName);
                } else {
                    return Win32RegDeleteValue(hKey, lpValueName);
                }
            }
            internal static uint RegDeleteKey(IntPtr hKey, string lpSubKey) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegDeleteKey(hKey, lpSubKey);
                } else {
                    return Win32RegDeleteKey(hKey, lpSubKey);
                }
            }
            internal static uint RegCreateKeyEx(IntPtr hKey, string lpSubKey, IntPtr Reserved, IntPtr lpClass, IntPtr dwOptions, IntPtr samDesired, IntPtr lpSecurityAttributes, out IntPtr phkResult, IntPtr lpdwDisposition) {
                if (Environment.OSVersion.Platform == PlatformID.WinCE) {
                    return WinCERegCreateKeyEx(hKey, lpSubKey, Reserved, lpClass, dwOptions, samDesired, lpSecurityAttributes, out phkResult, lpdwDisposition);
                } else {
                    return Win32RegCreateKeyEx(hKey, lpSubKey, Reserved, lpClass, dwOptions, samDesired, lpSecurityAttributes, out phkResult, lpdwDisposition);
                }
            }
            /// <summary>
            /// ERROR_NO_MORE_ITEMS ends the enumeration loops; any other nonzero code is treated as
            /// a failure.
            /// </summary>
            internal const uint ERROR_SUCCESS = 0;
            internal const uint ERROR_NO_MORE_ITEMS = 259;
            /// <summary>
            /// Access masks; KEY_READ | KEY_WRITE is used wherever a key is opened for change (the
            /// Value setter, Delete, CreateNewKey).
            /// </summary>
            internal const int KEY_READ = 0x20019;
            internal const int KEY_WRITE = 0x20006;
            /// <summary>
            /// Static fields, not constants, because an IntPtr cannot be const. Items compare their
            /// HivePtr to these by value with ==.
            /// </summary>
            internal static IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
            internal static IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
            internal static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
            internal static IntPtr HKEY_USERS = new IntPtr(unchecked((int)0x80000003));
        }

        /// <summary>
        /// Every identity property has a private setter, so hive, path and kind are fixed at
        /// construction; only SetValueName and the IsNewValue flag change an existing item.
        /// </summary>
        public RegistryItem Parent
        {
            get { return _parent; }
            private set
            {
                this._parent = value;
            }
        }
        public IntPtr HivePtr
        {
            get { return _hivePtr; }
            private set
            {
                this._hivePtr = value;
            }
        }
        public String KeyPath
        {
            get { return _keyPath; }
            private set
            {
                this._keyPath = value;
            }
        }
        public String ValueName
        {
            get { return _valueName; }
            private set
            {
                this._valueName = value;
            }
        }
        public RegistryValueKind ValueKind
        {
            get { return _valueKind; }
            private set
            {
                this._valueKind = value;
            }
        }

        /// <summary>
        /// Prefixes the hive name to the key path, for example "HKEY_CURRENT_USER" plus
        /// "Software\\Foo" gives "HKEY_CURRENT_USER\\Software\\Foo". A hive returns its name alone,
        /// while the root and value items throw.
        /// </summary>
        public String FullKeyPath
        {
            get
            {
                if (this.IsHive == false &&
                    this.IsKey == false) throw new InvalidOperationException("Item must be of hive or key kind.");

                String hiveName;
                if (HivePtr == NativeMethods.HKEY_CLASSES_ROOT)
                {
                    hiveName = "HKEY_CLASSES_ROOT";
                }
                else if (HivePtr == NativeMethods.HKEY_CURRENT_USER)
                {
                    hiveName = "HKEY_CURRENT_USER";
                }
                else if (HivePtr == NativeMethods.HKEY_LOCAL_MACHINE)
                {
                    hiveName = "HKEY_LOCAL_MACHINE";
                }
                else if (HivePtr == NativeMethods.HKEY_USERS)
                {
                    hiveName = "HKEY_USERS";
                }
                else
                {
                    throw new InvalidOperationException("Invalid hive name.");
                }

                if (IsHive)
                {
                    return hiveName;
                }
                else if (IsKey)
                {
                    return hiveName + "\\" + this.KeyPath;
                }
                else
                {
                    throw new InvalidOperationException("Cannot determine full path.");
                }
            }
        }

        /// <summary>
        /// Changes only the in-memory name and label; the value in the registry is not renamed. A
        /// null name also makes IsValueName false unless the item is a new value.
        /// </summary>
        public void SetValueName(string newValueName)
        {
            this.ValueName = newValueName;
            if (String.IsNullOrEmpty(this.ValueName))
            {
                this.Text = "(Default)";
            }
            else
            {
                this.Text = this.ValueName;
            }
        }

        /// <summary>
        /// The kind follows from the three identity fields: the root has none set, a hive only the
        /// handle, a key handle and path, a value all three. Any item flagged as new also counts as
        /// a value.
        /// </summary>
        public bool IsRoot { get { return HivePtr == IntPtr.Zero && KeyPath == null && ValueName == null; } }
        public bool IsHive { get { return HivePtr != IntPtr.Zero && KeyPath == null && ValueName == null; } }
        public bool IsKey { get { return HivePtr != IntPtr.Zero && KeyPath != null && ValueName == null; } }
        public bool IsValueName { get { return (HivePtr != IntPtr.Zero && KeyPath != null && ValueName != null) || IsNewValue; } }
        /// <summary>
        /// A value with a null or empty name; Delete empties such a value instead of removing it.
        /// </summary>
        public bool IsDefaultValueName { get { return IsValueName && String.IsNullOrEmpty(ValueName); } }
        /// <summary>
        /// Ranks the kinds 0 to 3 for CompareTo, so hives sort before keys and keys before values.
        /// int.MaxValue covers any combination of fields that matches no kind.
        /// </summary>
        private int Level{
            get{
                if (IsRoot){ return 0; }
                if (IsHive){ return 1; }
                if (IsKey){ return 2; }
                if (IsValueName){ return 3; }
                return int.MaxValue;
            }
        }

        /// <summary>
        /// True for the root, hives and keys, and for an item that matches no kind.
        /// </summary>
        public bool HasSubitems { get { return this.IsValueName == false; } }

        /// <summary>
        /// Two items are equal when they name the same hive, path and value, whatever their Parent,
        /// kind or label. Two separately built items for one key therefore compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            RegistryItem other = obj as RegistryItem;
            return other != null &&
                HivePtr == other.HivePtr &&
                KeyPath == other.KeyPath &&
                ValueName == other.ValueName;
        }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Returns the label, so the item shows as "(Default)" or as its key name wherever it is
        /// turned into a string.
        /// </summary>
        public override string ToString() { return this.Text; }

        /// <summary>
        /// The same handle-to-name mapping as FullKeyPath, but it returns null for the root or an
        /// unknown handle instead of throwing; GetSubitems uses it in its error message.
        /// </summary>
        public string HiveString
        {
            get
            {
                if (HivePtr == NativeMethods.HKEY_CLASSES_ROOT)
                {
                    return "HKEY_CLASSES_ROOT";
                }
                else if (HivePtr == NativeMethods.HKEY_CURRENT_USER)
                {
                    return "HKEY_CURRENT_USER";
                }
                else if (HivePtr == NativeMethods.HKEY_LOCAL_MACHINE)
                {
                    return "HKEY_LOCAL_MACHINE";
                }
                else if (HivePtr == NativeMethods.HKEY_USERS)
                {
                    return "HKEY_USERS";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds a new item on each read; two reads give distinct objects that still compare equal
        /// through Equals.
        /// </summary>
        public static RegistryItem RootItem
        {
            get
            {
                return new RegistryItem(null, IntPtr.Zero, null, null, RegistryValueKind.Unknown);
            }
        }

        /// <summary>
        /// Sorted by default.
        /// </summary>
        public RegistryItem[] GetSubitems()
        {
            return GetSubitems(true);
        }
        /// <summary>
        /// The root yields the four hives in a fixed order whatever sort says. A hive is enumerated
        /// on its predefined handle with "" as the base path, so its child keys get paths equal to
        /// their names. A key is opened read-only and its handle is closed in the finally block
        /// even when enumeration throws. Value items return null.
        /// </summary>
        public RegistryItem[] GetSubitems(bool sort)
        {
            if (this.IsRoot)
            {
                List<RegistryItem> subitems = new List<RegistryItem>();
                subitems.Add(new RegistryItem(this, NativeMethods.HKEY_CLASSES_ROOT, null, null, RegistryValueKind.Unknown));
                subitems.Add(new RegistryItem(this, NativeMethods.HKEY_CURRENT_USER, null, null, RegistryValueKind.Unknown));
                subitems.Add(new RegistryItem(this, NativeMethods.HKEY_LOCAL_MACHINE, null, null, RegistryValueKind.Unknown));
                subitems.Add(new RegistryItem(this, NativeMethods.HKEY_USERS, null, null, RegistryValueKind.Unknown));
                return subitems.ToArray();
            }
            else if (this.IsHive)
            {
                return GetSubitems(this.HivePtr, "", sort);
            }
            else if (this.IsKey)
            {
                IntPtr keyPtr = IntPtr.Zero;
                try
                {
                    uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ, out keyPtr);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        return GetSubitems(keyPtr, this.KeyPath, sort);
                    }
                    else
                    {
                        // The message carries the error code and the full hive and key path.
                        throw new InvalidOperationException(String.Format("Error ({0}) opening key {1}\\{2}.", ret, this.HiveString, this.KeyPath));
                    }
                }
                finally
                {
                    if (keyPtr != IntPtr.Zero)
                    {
                        NativeMethods.RegCloseKey(keyPtr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes two passes over the open handle, first subkeys and then values, each counting an
        /// index up from 0 until ERROR_NO_MORE_ITEMS. Any other code throws and discards the items
        /// collected so far. Children take this item as Parent and this item's hive handle;
        /// parentPtr is used only to enumerate.
        /// </summary>
        private RegistryItem[] GetSubitems(IntPtr parentPtr, string keyPath, bool sort)
        {
            List<RegistryItem> subitems = new List<RegistryItem>();

            int i = 0;
            while (true)
            {
                // Declared inside the loop so each call starts with the full 256-character
                // capacity, because the function overwrites the count with the length of the name
                // it wrote.
                int keyNameSize = 256;
                StringBuilder keyName = new StringBuilder(keyNameSize);
                uint ret = NativeMethods.RegEnumKey(parentPtr, i, keyName, ref keyNameSize);
                if (ret == NativeMethods.ERROR_SUCCESS)
                {
                    // A call that succeeds but returns an empty name adds no item.
                    if (keyName.Length > 0)
                    {
                        // GetFullPath joins the base path and the name: "Software" and "Foo" give
                        // "Software\\Foo"; under a hive the base "" gives just "Foo".
                        subitems.Add(new RegistryItem(this, this.HivePtr, GetFullPath(keyPath, keyName.ToString()), null, RegistryValueKind.Unknown));
                    }
                }
                else if (ret == NativeMethods.ERROR_NO_MORE_ITEMS)
                {
                    break;
                }
                else
                {
                    throw new InvalidOperationException(String.Format("Error {0} enumerating keys.", ret));
                }
                ++i;
            }

            // Placeholder for the unnamed value, typed as String. It is added at the end unless
            // enumeration finds a value that stands for the default, so each listed hive or key
            // shows exactly one default entry.
            RegistryItem defaultValueItem = new RegistryItem(this, this.HivePtr, keyPath, "", RegistryValueKind.String);

            i = 0;
            while (true)
            {
                // (16 * 1024) * sizeof(char) is 32768, passed as the name capacity in characters;
                // it is reset on each pass because the function writes back the name length.
                int valueNameSize = (16 * 1024) * sizeof(char);
                StringBuilder valueName = new StringBuilder(valueNameSize);
                RegistryValueKind valueKind = RegistryValueKind.Unknown;
                // A zero data pointer and size 0 fetch only the name and type; the data is read
                // later through Value.
                uint ret = NativeMethods.RegEnumValue(parentPtr, i, valueName, ref valueNameSize, IntPtr.Zero, ref valueKind, IntPtr.Zero, 0);
                if (ret == NativeMethods.ERROR_SUCCESS)
                {
                    String valueNameString = valueName.ToString();
                    // The test below reads as "empty name, or else string kind and name Default
                    // and placeholder present and equal text", because && binds tighter than ||.
                    // Its two Value reads each open the key again, and they run only for a value
                    // named "Default" while the placeholder remains.
                    RegistryItem valueItem = new RegistryItem(this, this.HivePtr, keyPath, valueNameString, valueKind);
                    // A value counts as the default value when its name is empty. It also counts
                    // as default when it is a string or expandable string named "Default" whose
                    // text equals what the placeholder reads, while the placeholder is still
                    // there. Either way it is relabelled "(Default)" and the placeholder is
                    // dropped, so only one default entry appears.
                    if (valueNameString.Length == 0 ||
                        (valueItem.ValueKind == RegistryValueKind.String || valueItem.ValueKind == RegistryValueKind.ExpandString) &&
                        String.Compare(valueNameString, "Default") == 0 && defaultValueItem != null &&
                        String.Compare(defaultValueItem.Value as string, valueItem.Value as string, StringComparison.InvariantCulture) == 0)
                    {
                        // SetValueName stores "" as the name, so later Value, HasValue and Delete
                        // calls on this item address the key's unnamed value.
                        valueItem.SetValueName("");
                        subitems.Add(valueItem);
                        // Clearing the placeholder stops a later value from matching the second
                        // branch and keeps the placeholder out of the list.
                        defaultValueItem = null;
                    }
                    else
                    {
                        subitems.Add(valueItem);
                    }
                }
                else if (ret == NativeMethods.ERROR_NO_MORE_ITEMS)
                {
                    break;
                }
                else
                {
                    throw new InvalidOperationException(String.Format("Error {0} enumerating values.", ret));
                }
                ++i;
            }
            // Added only when no enumerated value took its place.
            if (defaultValueItem != null)
            {
                subitems.Add(defaultValueItem);
            }


            // CompareTo puts keys (level 2) before values (level 3). Keys are ordered by label,
            // and values by name, where "" sorts before any non-empty name, so the default comes
            // first among values.
            if (sort)
            {
                subitems.Sort();
            }

            return subitems.ToArray();
        }

        /// <summary>
        /// A null or empty base returns the new part alone. This covers children of a hive (base
        /// "") and CreateNewKey called on a hive (KeyPath null).
        /// </summary>
        private static string GetFullPath(string basePath, string newPart)
        {
            if (String.IsNullOrEmpty(basePath))
            {
                return newPart;
            }
            else
            {
                return (basePath + @"\" + newPart);
            }
        }

        /// <summary>
        /// True when a size-only query for the value succeeds, false for any query failure. A new
        /// value returns false without touching the registry; failing to open the key throws.
        /// </summary>
        public bool HasValue
        {
            get
            {
                if (this.IsValueName == false) throw new InvalidOperationException("Item must be of value kind.");
                if (IsNewValue) { return false; }
                IntPtr keyPtr = IntPtr.Zero;
                try
                {
                    uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ, out keyPtr);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        string valueName = this.ValueName;
                        RegistryValueKind valueKind = RegistryValueKind.Unknown;
                        int valueBufSize = 0;
                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, IntPtr.Zero, ref valueBufSize);
                        if (ret == NativeMethods.ERROR_SUCCESS)
                        {
                            return true;
                        }
                        return false;
                    }
                    throw new InvalidOperationException(String.Format("Error ({0}) opening key.", ret));
                }
                finally
                {
                    if (keyPtr != IntPtr.Zero)
                    {
                        NativeMethods.RegCloseKey(keyPtr);
                    }
                }
            }
        }

        /// <summary>
        /// A new value returns an empty default of its kind without touching the registry; a new
        /// value of any other kind falls through to a registry read. Otherwise a size-only query
        /// gives the stored type and byte count, the buffer is sized from it, and a second query
        /// fills it.
        /// </summary>
        public object Value
        {
            get
            {
                if (this.IsValueName == false) throw new InvalidOperationException("Item must be of value kind.");
                if (IsNewValue)
                {
                    switch (this.ValueKind)
                    {
                        case RegistryValueKind.String:
                            return String.Empty;
                        case RegistryValueKind.Binary:
                            return new byte[] { };
                        case RegistryValueKind.DWord:
                            return (uint)0;
                        case RegistryValueKind.QWord:
                            return (ulong)0;
                        case RegistryValueKind.MultiString:
                            return new string[] { };
                        case RegistryValueKind.ExpandString:
                            return String.Empty;
                    }
                }
                IntPtr keyPtr = IntPtr.Zero;
                try
                {
                    uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ, out keyPtr);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        string valueName = this.ValueName;
                        RegistryValueKind valueKind = RegistryValueKind.Unknown;
                        int valueBufSize = 0;
                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, IntPtr.Zero, ref valueBufSize);
                        if (ret == NativeMethods.ERROR_SUCCESS)
                        {
                            // A stored type that differs from ValueKind, for example a value
                            // rewritten with another type after listing, yields null rather than a
                            // reinterpreted object.
                            if (this.ValueKind == valueKind)
                            {
                                switch (this.ValueKind)
                                {
                                    case RegistryValueKind.String:
                                    case RegistryValueKind.ExpandString:
                                        // The buffer is exactly the size the first query reported,
                                        // and the second query writes the number of bytes it
                                        // filled back into valueBufSize.
                                        byte[] stringBuf = new byte[valueBufSize];
                                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, stringBuf, ref valueBufSize);
                                        if (ret == NativeMethods.ERROR_SUCCESS)
                                        {
                                            if (valueBufSize == 0)
                                            {
                                                return "";
                                            }
                                            // Drops one trailing UTF-16 null. "ab" stored as 61 00
                                            // 62 00 00 00 (6 bytes) decodes the first 4 bytes to
                                            // "ab"; data without a terminator is decoded whole.
                                            if (valueBufSize >= 2 && stringBuf[valueBufSize - 2] == '\0' && stringBuf[valueBufSize - 1] == '\0')
                                            {
                                                return Encoding.Unicode.GetString(stringBuf, 0, valueBufSize - 2);
                                            }
                                            return Encoding.Unicode.GetString(stringBuf, 0, valueBufSize);
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(String.Format("Error ({0}) reading value.", ret));
                                        }
                                    case RegistryValueKind.Binary:
                                        byte[] binaryBuf = new byte[valueBufSize];
                                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, binaryBuf, ref valueBufSize);
                                        if (ret == NativeMethods.ERROR_SUCCESS)
                                        {
                                            return binaryBuf;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(String.Format("Error ({0}) reading value.", ret));
                                        }
                                    // The result is a boxed uint, and for QWord below a boxed
                                    // ulong, so callers must unbox with exactly that type.
                                    case RegistryValueKind.DWord:
                                        uint dwordValue = 0;
                                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, ref dwordValue, ref valueBufSize);
                                        if (ret == NativeMethods.ERROR_SUCCESS)
                                        {
                                            return dwordValue;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(String.Format("Error ({0}) reading value.", ret));
                                        }
                                    case RegistryValueKind.QWord:
                                        ulong qwordValue = 0;
                                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, ref qwordValue, ref valueBufSize);
                                        if (ret == NativeMethods.ERROR_SUCCESS)
                                        {
                                            return qwordValue;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(String.Format("Error ({0}) reading value.", ret));
                                        }
                                    case RegistryValueKind.MultiString:
                                        byte[] multistringBuf = new byte[valueBufSize];
                                        ret = NativeMethods.RegQueryValueEx(keyPtr, valueName, IntPtr.Zero, ref valueKind, multistringBuf, ref valueBufSize);
                                        if (ret == NativeMethods.ERROR_SUCCESS)
                                        {
                                            // A multi-string is null-separated and ends with an
                                            // extra null. Split therefore gives up to two trailing
                                            // empty parts, which are dropped. For example, "a\0b\0\0"
                                            // splits into ["a","b","",""] and gives ["a","b"], and
                                            // "a\0" or no data at all lose just their empty parts.
                                            string resultStr = Encoding.Unicode.GetString(multistringBuf, 0, valueBufSize);
                                            string[] stringParts = resultStr.Split(new char[] { '\0' });
                                            int count = stringParts.Length;
                                            for (int drop = 0; drop < 2 && count > 0 && stringParts[count - 1].Length == 0; ++drop)
                                                --count;
                                            string[] result = new string[count];
                                            Array.Copy(stringParts, result, result.Length);
                                            return result;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(String.Format("Error ({0}) reading value.", ret));
                                        }
                                    // Any other stored type reads as an empty byte array.
                                    default:
                                        return new byte[] { };
                                }
                            }
                            else
                            {
                                // Reached when the stored type differs from ValueKind.
                                return null;
                            }
                        }
                        else if(ret == 2
                            && this.ValueName.Length == 0 
                            && this.ValueKind == RegistryValueKind.String){
                            return null;
                        }
                        else
                        {
                            throw new InvalidOperationException(String.Format("Error ({0}) reading value's size.", ret));
                        }
                    }
                    // Reached only when opening the key failed.
                    throw new InvalidOperationException(String.Format("Error ({0}) opening key.", ret));
                }
                finally
                {
                    if (keyPtr != IntPtr.Zero)
                    {
                        NativeMethods.RegCloseKey(keyPtr);
                    }
                }
            }
            // Opens the key for read and write, encodes the object according to ValueKind and
            // writes it; an unknown kind or a failed write throws. The kind check sits inside the
            // try, so the finally block runs with a zero handle and closes nothing.
            set
            {
                IntPtr keyPtr = IntPtr.Zero;
                try
                {
                    if (this.IsValueName == false) throw new InvalidOperationException("Item must be of value kind.");
                    uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ | NativeMethods.KEY_WRITE, out keyPtr);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        string valueName = this.ValueName;

                        switch (this.ValueKind)
                        {
                            case RegistryValueKind.String:
                                // Appends the terminator: "ab" becomes "ab\0", Length 3, so 6
                                // bytes are written. A null value formats as "" and writes only
                                // the terminator, and a non-string object is written as its
                                // ToString text.
                                string stringData = String.Format("{0}{1}", value, '\0');
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.String, stringData, stringData.Length * sizeof(Char));
                                break;
                            case RegistryValueKind.Binary:
                                // These casts need exact types: byte[] for Binary, boxed uint for
                                // DWord, boxed ulong for QWord and string[] for MultiString. A
                                // boxed int for a DWord throws InvalidCastException before
                                // anything is written.
                                byte[] binaryData = (byte[])value;
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.Binary, binaryData, binaryData.Length);
                                break;
                            case RegistryValueKind.DWord:
                                uint dwordData = (uint)value;
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.DWord, ref dwordData, sizeof(uint));
                                break;
                            case RegistryValueKind.QWord:
                                ulong qwordData = (ulong)value;
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.QWord, ref qwordData, sizeof(ulong));
                                break;
                            case RegistryValueKind.MultiString:
                                // Each part is followed by a two-byte null, and a final one closes
                                // the list. ["a","b"] becomes 61 00 00 00 62 00 00 00 00 00 (10
                                // bytes), and an empty array becomes 2 zero bytes. The getter's
                                // trimming turns both back into the same arrays.
                                string[] stringParts = (string[])value;
                                List<byte> stringDataList = new List<byte>();
                                for (int i = 0; i < stringParts.Length; ++i)
                                {
                                    stringDataList.AddRange(Encoding.Unicode.GetBytes(stringParts[i]));
                                    stringDataList.AddRange(new byte[2]);
                                }
                                stringDataList.AddRange(new byte[2]);
                                byte[] multiStringData = stringDataList.ToArray();
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.MultiString, multiStringData, multiStringData.Length);
                                break;
                            case RegistryValueKind.ExpandString:
                                string expandStringData = String.Format("{0}{1}", value, '\0');
                                ret = NativeMethods.RegSetValueEx(keyPtr, valueName, IntPtr.Zero, RegistryValueKind.ExpandString, expandStringData, expandStringData.Length * sizeof(Char));
                                break;
                            default:
                                throw new InvalidOperationException(String.Format("Unknown ({0}) data type.", this.ValueKind));
                        }
                        if (ret != NativeMethods.ERROR_SUCCESS)
                        {
                            throw new InvalidOperationException(String.Format("Error ({0}) writing value.", ret));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(String.Format("Error ({0}) opening key.", ret));
                    }
                }
                finally
                {
                    if (keyPtr != IntPtr.Zero)
                    {
                        NativeMethods.RegCloseKey(keyPtr);
                    }
                }
                // Reached only when no exception was thrown, so a new value becomes an ordinary
                // one after its first successful write.
                this.IsNewValue = false;
            }
        }

        /// <summary>
        /// Turns the value into editable text that SetValueAsString parses back. Bytes become
        /// upper-case hex pairs separated by spaces ([0x0A,0xFF] gives "0A FF"), numbers become
        /// decimal in the current culture, and multi-strings are joined with CRLF. Each call reads
        /// the registry once through Value, and other kinds give null.
        /// </summary>
        public string GetValueAsString()
        {
            switch (this.ValueKind)
            {
                case RegistryValueKind.String:
                    return (string)this.Value;
                case RegistryValueKind.Binary:
                    byte[] binaryValue = (byte[])this.Value;
                    StringBuilder result = new StringBuilder();
                    for (int i = 0; i < binaryValue.Length; ++i)
                    {
                        if (result.Length > 0)
                        {
                            result.Append(@" ");
                        }
                        result.Append(binaryValue[i].ToString("X2"));
                    }
                    return result.ToString();
                case RegistryValueKind.DWord:
                    return ((uint)this.Value).ToString(CultureInfo.CurrentCulture);
                case RegistryValueKind.QWord:
                    return ((ulong)this.Value).ToString(CultureInfo.CurrentCulture);
                case RegistryValueKind.MultiString:
                    return String.Join("\r\n", (string[])this.Value);
                case RegistryValueKind.ExpandString:
                    return (string)this.Value;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parses the text by ValueKind and writes it at once through the Value setter. A kind
        /// without a case does nothing. A parse error throws before anything is written.
        /// </summary>
        public void SetValueAsString(string newValue)
        {
            switch (this.ValueKind)
            {
                case RegistryValueKind.String:
                    this.Value = newValue;
                    break;
                case RegistryValueKind.Binary:
                    // Spaces are removed and each digit pair becomes a byte: "0A 1b FF" gives
                    // [0x0A,0x1B,0xFF]. An odd digit count makes Substring throw
                    // ArgumentOutOfRangeException, and a non-hex pair makes byte.Parse throw
                    // FormatException.
                    string hexDigits = newValue.Replace(" ", "");
                    List<byte> parts = new List<byte>();
                    for (int i = 0; i < hexDigits.Length; i = i + 2)
                    {
                        string byteString = hexDigits.Substring(i, 2);
                        parts.Add(byte.Parse(byteString, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    }
                    this.Value = parts.ToArray();

                    break;
                case RegistryValueKind.DWord:
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign, but
                    // "-1" overflows a uint and throws OverflowException. Hex text is not accepted
                    // here.
                    this.Value = uint.Parse(newValue, NumberStyles.Integer, CultureInfo.CurrentCulture);
                    break;
                case RegistryValueKind.QWord:
                    this.Value = ulong.Parse(newValue, NumberStyles.Integer, CultureInfo.CurrentCulture);
                    break;
                case RegistryValueKind.MultiString:
                    List<string> multiString = new List<string>();
                    // Splits on LF and strips one trailing CR per line, so "a\r\nb" and "a\nb"
                    // both give ["a","b"]. An empty string gives [""], and a trailing newline adds
                    // an empty last entry.
                    string[] multiStringNL = newValue.Split(new char[] { '\n' });
                    for (int i = 0; i < multiStringNL.Length; ++i)
                    {
                        if (multiStringNL[i].EndsWith("\r"))
                        {
                            multiString.Add(multiStringNL[i].Remove(multiStringNL[i].Length - 1, 1));
                        }
                        else
                        {
                            multiString.Add(multiStringNL[i]);
                        }
                    }
                    this.Value = multiString.ToArray();
                    break;
                case RegistryValueKind.ExpandString:
                    this.Value = newValue;
                    break;
            }
        }

        /// <summary>
        /// A key is deleted with its whole subtree through the managed Registry API. A named value
        /// is deleted through the native call, the default value is emptied, and the root or a hive
        /// throws.
        /// </summary>
        public void Delete()
        {
            if (this.IsKey)
            {
                // The key is addressed through its parent's hive and path plus its own label,
                // which the constructor set to the last segment of KeyPath and so names the key
                // relative to its parent.
                RegistryItem parentItem = this.Parent;

                RegistryKey baseKey = null;
                if (parentItem.HivePtr == NativeMethods.HKEY_CLASSES_ROOT)
                {
                    baseKey = Registry.ClassesRoot;
                }
                else if (parentItem.HivePtr == NativeMethods.HKEY_CURRENT_USER)
                {
                    baseKey = Registry.CurrentUser;
                }
                else if (parentItem.HivePtr == NativeMethods.HKEY_LOCAL_MACHINE)
                {
                    baseKey = Registry.LocalMachine;
                }
                else if (parentItem.HivePtr == NativeMethods.HKEY_USERS)
                {
                    baseKey = Registry.Users;
                }
                else
                {
                    throw new InvalidOperationException("Hive not found.");
                }

                // Under a hive the subtree is deleted directly from the hive's base key. Otherwise
                // the parent path is opened writable, and the using block disposes that key once
                // the delete is done.
                if (parentItem.IsHive)
                {
                    baseKey.DeleteSubKeyTree(this.Text);
                }
                else
                {
                    using (RegistryKey parentKey = baseKey.OpenSubKey(parentItem.KeyPath, true))
                    {
                        parentKey.DeleteSubKeyTree(this.Text);
                    }
                }
            }
            else if (this.IsValueName)
            {
                // The default value is not removed; it is overwritten with "" through the Value
                // setter, so the entry stays in the list.
                if (IsDefaultValueName)
                {
                    this.Value = "";
                    return;
                }

                IntPtr keyPtr = IntPtr.Zero;
                try
                {
                    // The key is opened for read and write, then the value is deleted by name;
                    // either failure throws with its error code.
                    uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ | NativeMethods.KEY_WRITE, out keyPtr);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        ret = NativeMethods.RegDeleteValue(keyPtr, this.ValueName);
                        if (ret != NativeMethods.ERROR_SUCCESS)
                        {
                            throw new InvalidOperationException(String.Format("Error ({0}) deleting value.", ret));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(String.Format("Error ({0}) opening key.", ret));
                    }
                }
                finally
                {
                    if (keyPtr != IntPtr.Zero)
                    {
                        NativeMethods.RegCloseKey(keyPtr);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Set only by CreateNewValueDeferred and cleared by the Value setter after a successful
        /// write.
        /// </summary>
        public bool IsNewValue
        {
            get { return _isNewValue; }
            private set
            {
                this._isNewValue = value;
            }
        }

        /// <summary>
        /// Builds a value item under a hive or key only in memory, with an empty name and the given
        /// kind; nothing reaches the registry until Value is assigned. Under a hive the path is "",
        /// so that write opens the hive itself. Until SetValueName gives it a name, a write goes to
        /// the key's unnamed value. Meanwhile the getter returns empty defaults and HasValue is
        /// false.
        /// </summary>
        public RegistryItem CreateNewValueDeferred(RegistryValueKind valueKind)
        {
            if (this.IsHive || this.IsKey)
            {
                RegistryItem newItem;
                if (this.IsHive)
                {
                    newItem = new RegistryItem(this, this.HivePtr, "", "", valueKind);
                }
                else
                {
                    newItem = new RegistryItem(this, this.HivePtr, this.KeyPath, "", valueKind);
                }

                newItem.IsNewValue = true;

                return newItem;
            }
            else
            {
                throw new InvalidOperationException("Cannot create value on non-key.");
            }
        }

        /// <summary>
        /// Opens this item's key for read and write, creates or opens the child named name, closes
        /// the child handle at once and returns a key item for it. On a hive KeyPath is null, so
        /// the hive itself is opened and GetFullPath yields just the name. The returned item
        /// belongs to no earlier GetSubitems result.
        /// </summary>
        public RegistryItem CreateNewKey(string name)
        {
            IntPtr keyPtr = IntPtr.Zero;
            try
            {
                uint ret = NativeMethods.RegOpenKeyEx(this.HivePtr, this.KeyPath, IntPtr.Zero, NativeMethods.KEY_READ | NativeMethods.KEY_WRITE, out keyPtr);
                if (ret == NativeMethods.ERROR_SUCCESS)
                {
                    IntPtr newKeyPtr = IntPtr.Zero;
                    ret = NativeMethods.RegCreateKeyEx(keyPtr, name, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out newKeyPtr, IntPtr.Zero);
                    if (ret == NativeMethods.ERROR_SUCCESS)
                    {
                        NativeMethods.RegCloseKey(newKeyPtr);
                        return new RegistryItem(this, this.HivePtr, GetFullPath(this.KeyPath, name), null, RegistryValueKind.Unknown);
                    }
                    else
                    {
                        throw new InvalidOperationException(String.Format("Error ({0}) creating key.", ret));
                    }
                }
                else
                {
                    throw new InvalidOperationException(String.Format("Error ({0}) opening key.", ret));
                }
            }
            finally
            {
                if (keyPtr != IntPtr.Zero)
                {
                    NativeMethods.RegCloseKey(keyPtr);
                }
            }
        }

        #region IComparable<RegistryItem> Members
        /// <summary>
        /// Orders first by kind level: a hive against a key gives 1 - 2 = -1, so the hive comes
        /// first. At the same level, values compare by name and other items by label, using
        /// String.Compare's current-culture ordering.
        /// </summary>
        int IComparable<RegistryItem>.CompareTo(RegistryItem other)
        {
            if (Level == other.Level)
            {
                if (this.IsValueName && other.IsValueName)
                {
                    return String.Compare(this.ValueName, other.ValueName);
                }
                else
                {
                    return String.Compare(this.Text, other.Text);
                }
            }
            return (Level - other.Level);
        }
        #endregion
    }
}
