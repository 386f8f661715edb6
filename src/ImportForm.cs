/*
 * Imports a .reg file line by line. Lines ending in a backslash are joined to the next, a
 * bracketed line sets the current key path and creates the key, and "@=" or quoted-name lines set
 * values under that key through RegistryCreator.SetValue with the raw data text.
 */
using System;
using System.IO;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Reads a .reg file into the registry through RegistryCreator.
    /// </summary>
    class ImportForm : DialogForm {

        private TextBox txtFile;

        public ImportForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Each section's key is created, then each value under it is set.
        /// </summary>
        protected override bool Accept() {
            // Stays null until the first section, so a value line before any section passes a null
            // key path.
            string keyPath = null;
            string line = string.Empty;
            // The whole file is read before any line is handled.
            foreach (string fileLine in File.ReadAllLines(this.txtFile.Text)) {
                // A line that ends in a backslash goes on in the next line.
                line += fileLine.Trim();
                if (line.EndsWith("\\")) {
                    line = line.Remove(line.Length - 1);
                    continue;
                }

                // For example, "[HKEY_CURRENT_USER\software\x]" gives the key path without its
                // brackets.
                if (line.StartsWith("[") && line.EndsWith("]")) {
                    keyPath = line.Substring(1, line.Length - 2);
                    RegistryCreator.CheckAndCreateKey(keyPath);
                } else if (line.StartsWith("@=")) {
                    RegistryCreator.SetValue(keyPath, string.Empty, line.Substring(2));
                } else if (line.StartsWith("\"") && line.Contains("\"=")) {
                    // For example, "\"name\"=dword:5" gives end 5, the name "name" and the data
                    // "dword:5".
                    int end = line.IndexOf("\"=");
                    RegistryCreator.SetValue(keyPath, line.Substring(1, end - 1), line.Substring(end + 2));
                } else if (line.Length > 0 && !line.StartsWith(";") && !line.StartsWith("Windows Registry Editor")) {
                    throw new InvalidOperationException(String.Format("Cannot parse line \"{0}\".", line));
                }
                // Cleared only after a complete line, so continued pieces build up until then.
                line = string.Empty;
            }
            return true;
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.txtFile = this.AddTextBox("Import from file:", "txtFile", 4);
            this.AddBrowseButton(this.txtFile, new OpenFileDialog());
            this.Name = "ImportForm";
            this.Text = "Import";
            this.ResumeLayout(false);
        }

    }
}
