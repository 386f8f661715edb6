/*
 * These tests check reading and writing of registry files through the export and import dialogs.
 * One test exports the test key, deletes it, imports the file again and compares the whole tree
 * before and after. Other tests write the file text directly to check line joining, multi-string
 * parsing and error messages. Every test uses one temporary file, which the explicit Dispose
 * deletes before running the inherited cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MobiReg.Tests {
    public class RegFileTests : TestKeyBase, IDisposable {

        private readonly string file = Path.GetTempFileName();

        void IDisposable.Dispose() {
            File.Delete(this.file);
            // The explicit interface member cannot be called as this.Dispose(), so this call binds
            // to the inherited public Dispose and does not recurse.
            this.Dispose();
        }

        /// <summary>
        /// Every key and value under a key, with kinds and data, as text.
        /// </summary>
        private static IEnumerable<string> Dump(RegistryItem key) {
            // Keys are listed by path and then walked depth first, so children follow their
            // parent. Values give name, kind and text data, so a change to any of these changes
            // the dump.
            foreach (RegistryItem item in key.GetSubitems()) {
                if (item.IsKey) {
                    yield return item.FullKeyPath;
                    foreach (string line in Dump(item)) {
                        yield return line;
                    }
                } else {
                    yield return item.Text + "|" + item.ValueKind + "|" + item.GetValueAsString();
                }
            }
        }

        /// <summary>
        /// Runs the import dialog directly and answers any message box with OK. It returns the
        /// message text, or null when no message was shown.
        /// </summary>
        private string Import() {
            string message = null;
            using (ImportForm form = new ImportForm())
            using (OnMessageBox(shown => message = shown, DialogResult.OK)) {
                Control(form, "txtFile").Text = this.file;
                Click(form, 0);
            }
            return message;
        }

        [Fact]
        public void ExportedKeyImportsBackTheSame() {
            // The empty name stands for the key's default value, so it must also survive the round
            // trip.
            SetValue(this.Key, "", RegistryValueKind.String, "default");
            SetValue(this.Key, "s", RegistryValueKind.String, "text");
            SetValue(this.Key, "b", RegistryValueKind.Binary, new byte[] { 0x0A, 0xFF });
            SetValue(this.Key, "d", RegistryValueKind.DWord, 42u);
            SetValue(this.Key, "q", RegistryValueKind.QWord, 42ul);
            SetValue(this.Key, "m", RegistryValueKind.MultiString, new[] { "a", "b" });
            SetValue(this.Key, "e", RegistryValueKind.ExpandString, "%P%");
            SetValue(this.Key.CreateNewKey("child"), "c", RegistryValueKind.String, "in child");
            // The dump is taken before export so it can be compared with the tree that the import
            // rebuilds.
            string[] before = Dump(this.Key).ToArray();

            using (MainForm form = StartAtKey()) {
                using (OnDialog("ExportForm", dialog => {
                    Control(dialog, "txtFile").Text = this.file;
                    Click(dialog, 0);
                })) {
                    Get<MenuItem>(form, "mnuExport").PerformClick();
                }
                // With the whole key deleted, every key and value compared at the end must come
                // from the import.
                this.Key.Delete();
                // An error is answered and the dialog closed, so that the test fails and does not hang.
                string message = null;
                using (OnMessageBox(shown => message = shown, DialogResult.OK))
                using (OnDialog("ImportForm", dialog => {
                    Control(dialog, "txtFile").Text = this.file;
                    Click(dialog, 0);
                    dialog.Close();
                })) {
                    Get<MenuItem>(form, "mnuImport").PerformClick();
                }
                Assert.Null(message);
            }
            // A DWORD of 42 is written as eight hex digits, 0000002a.
            Assert.Contains("\"d\"=dword:0000002a", File.ReadAllLines(this.file));
            Assert.Equal(before, Dump(this.Key).ToArray());
        }

        [Fact]
        public void ImportJoinsALineThatEndsInABackslash() {
            // The comment line and the blank lines must be skipped. The trailing backslash
            // continues the hex data on the next line, so the bytes 0a, ff and 01 form one value.
            File.WriteAllText(this.file, "Windows Registry Editor Version 5.00\r\n\r\n; by hand\r\n[" + this.Key.FullKeyPath + "\\hand]\r\n\"Data\"=hex:0a,ff,\\\r\n  01\r\n");
            Assert.Null(Import());
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x01 }, Find(Find(this.Key, "hand"), "Data").Value);
        }

        [Fact]
        public void ImportReadsAMultiStringWithNoDataOrOneTerminator() {
            // An empty hex(7) list is read as no strings. The second list holds one entry before
            // its terminator, so it gives one string.
            File.WriteAllText(this.file, "[" + this.Key.FullKeyPath + "]\r\n\"none\"=hex(7):\r\n\"one\"=hex(7):61,00,00,00\r\n");
            Assert.Null(Import());
            Assert.Empty((string[])Find(this.Key, "none").Value);
            Assert.Equal(new[] { "a" }, (string[])Find(this.Key, "one").Value);
        }

        [Fact]
        public void SetValueReportsAKeyItCannotOpen() {
            // No key named "missing" exists under the test key, so SetValue is expected to throw.
            Assert.Throws<InvalidOperationException>(() => RegistryCreator.SetValue(this.Key.FullKeyPath + "\\missing", "v", "\"text\""));
        }

        [Fact]
        public void ImportReportsAValueItCannotParse() {
            File.WriteAllText(this.file, "Windows Registry Editor Version 5.00\r\n\r\n[" + this.Key.FullKeyPath + "]\r\n\"Bad\"=nothing\r\n");
            // The message quotes the text that follows the equals sign.
            Assert.Equal("Cannot parse value \"nothing\".", Import());
        }

    }
}
