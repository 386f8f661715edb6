/*
 * Writes a registry item and everything under it to a file in .reg text form. Accept opens the
 * file named in the text box as UTF-16, writes the header line and hands the item to WriteKey.
 * WriteKey recurses depth-first, and GetData turns each value into the text after its equals sign
 * according to the value's kind. GetHex gives bytes as comma-separated two-digit lowercase hex.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;


namespace MobiReg {
    /// <summary>
    /// Writes a hive or key, with all its subkeys and values, to a .reg file.
    /// </summary>
    class ExportForm : DialogForm {

        private RegistryItem key;
        private TextBox txtFile;

        public ExportForm(RegistryItem key) {
            InitializeComponent();

            this.key = key;
        }

        protected override bool Accept() {
            // False overwrites any existing file. A path that can't be opened, or a failed write,
            // throws into DialogForm, which shows the message and keeps the dialog open.
            using (StreamWriter writer = new StreamWriter(this.txtFile.Text, false, Encoding.Unicode)) {
                writer.WriteLine("Windows Registry Editor Version 5.00");
                WriteKey(writer, this.key);
            }
            return true;
        }

        /// <summary>
        /// One section a key: its values, then its subkeys' sections.
        /// </summary>
        private static void WriteKey(TextWriter writer, RegistryItem key) {
            // The subitems are read once and walked twice, so every value line comes before any
            // subkey section.
            RegistryItem[] subitems = key.GetSubitems();

            writer.WriteLine();
            writer.WriteLine("[{0}]", key.FullKeyPath);
            foreach (RegistryItem item in subitems) {
                // Keys give null data, and so do values that GetData can't write, so neither gets
                // a line here.
                string data = item.IsValueName ? GetData(item) : null;
                if (data != null) {
                    writer.WriteLine("{0}={1}", item.IsDefaultValueName ? "@" : "\"" + item.ValueName + "\"", data);
                }
            }
            foreach (RegistryItem item in subitems) {
                if (item.IsKey) {
                    WriteKey(writer, item);
                }
            }
        }

        /// <summary>
        /// The value's data as RegistryCreator.SetValue reads it; null for a default value that
        /// is not stored.
        /// </summary>
        private static string GetData(RegistryItem item) {
            object value = item.Value;
            if (value == null) {
                return null;
            }
            switch (item.ValueKind) {
                case RegistryValueKind.String:
                    return "\"" + value + "\"";
                case RegistryValueKind.Binary:
                    return "hex:" + GetHex((byte[])value);
                case RegistryValueKind.DWord:
                    // For example, 5 becomes "dword:00000005".
                    return "dword:" + ((uint)value).ToString("x8");
                case RegistryValueKind.QWord:
                    // BitConverter gives the bytes in the machine's byte order.
                    return "hex(b):" + GetHex(BitConverter.GetBytes((ulong)value));
                case RegistryValueKind.MultiString:
                    // Each string gets a closing NUL, and one more NUL ends the list. For example,
                    // {"a"} becomes "a\0\0", which is written as 61,00,00,00,00,00.
                    return "hex(7):" + GetHex(Encoding.Unicode.GetBytes(String.Concat(((string[])value).Select(s => s + "\0")) + "\0"));
                case RegistryValueKind.ExpandString:
                    return "hex(2):" + GetHex(Encoding.Unicode.GetBytes(value + "\0"));
                default:
                    return null;
            }
        }

        private static string GetHex(byte[] bytes) {
            return String.Join(",", bytes.Select(b => b.ToString("x2")));
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.txtFile = this.AddTextBox("Export to file:", "txtFile", 4);
            this.AddBrowseButton(this.txtFile, new SaveFileDialog());
            this.Name = "ExportForm";
            this.Text = "Export";
            this.ResumeLayout(false);
        }

    }
}
