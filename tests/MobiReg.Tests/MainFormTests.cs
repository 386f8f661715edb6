/*
 * Drives MainForm through the TestKeyBase helpers. Each test builds keys and values under its own
 * test key, starts the form, moves through the list, and checks the list texts, the selection, the
 * menu state and the registry contents. Private handlers are called by reflection. Modal dialogs
 * and message boxes are answered by timer callbacks that are set up before the call that shows
 * them.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MobiReg.Tests {
    public class MainFormTests : TestKeyBase {

        [Fact]
        public void StartListsTheFourHivesWithTheFirstSelected() {
            using (MainForm form = Start()) {
                // The hives are expected in exactly this order.
                Assert.Equal(new[] { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" }, Texts(form));
                Assert.Equal("HKEY_CLASSES_ROOT", Selected(form).Text);
                // At the root, Up, New and Export must all be disabled.
                Assert.False(Get<MenuItem>(form, "mnuUp").Enabled);
                Assert.False(Get<MenuItem>(form, "mnuNew").Enabled);
                Assert.False(Get<MenuItem>(form, "mnuExport").Enabled);
                // The start lays the list out, so hive names show whole.
                Assert.True(Get<ColumnHeader>(form, "list_colText").Width > 60);
            }
        }

        [Theory]
        [InlineData(0x001B1000, "software")] // Escape released: up to HKEY_CURRENT_USER, "software" selected
        [InlineData(0x001B0000, "(Default)")] // Escape pressed: nothing happens
        public void EscapeHotKeyGoesUpOnRelease(int lParam, string selected) {
            using (MainForm form = Start()) {
                Open(form, "HKEY_CURRENT_USER", "software");
                Select(form, "(Default)");
                // A window message is built on the form's handle with the number and lParam the
                // cases give.
                object[] args = { Message.Create(form.Handle, 786, IntPtr.Zero, new IntPtr(lParam)) };
                // The WndProc that Form declares is invoked through reflection with a by-ref
                // Message. Invoke dispatches virtually, so the message reaches MainForm's own
                // handling.
                typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Message).MakeByRefType() }, null).Invoke(form, args);
                // After going up, the key that was left is selected.
                Assert.Equal(selected, Selected(form).Text);
            }
        }

        [Fact]
        public void BrowseListsSubkeysThenValuesSortedAndRefreshKeepsTheSelection() {
            this.Key.CreateNewKey("b");
            SetValue(this.Key, "z", RegistryValueKind.String, "text");
            SetValue(this.Key, "a", RegistryValueKind.DWord, 5u);
            // A value named "Default" after the stored default value is listed under its own name.
            SetValue(this.Key, "", RegistryValueKind.String, "text");
            // Created after the empty-named value, so both exist side by side.
            SetValue(this.Key, "Default", RegistryValueKind.String, "text");
            using (MainForm form = StartAtKey()) {
                // Subkeys come first, then values, with (Default) leading and the others sorted by
                // name.
                Assert.Equal(new[] { "b", "(Default)", "a", "Default", "z" }, Texts(form));
                Select(form, "z");
                // Refresh rebuilds the list and must select the same item again by its text.
                Get<MenuItem>(form, "mnuRefresh").PerformClick();
                Assert.Equal("z", Selected(form).Text);
            }
        }

        [Fact]
        public void F8AndF9SelectTheFirstKeyAndValueAndAValueShowsInThePreview() {
            this.Key.CreateNewKey("b");
            SetValue(this.Key, "z", RegistryValueKind.String, "text");
            using (MainForm form = StartAtKey()) {
                // F9 is expected to select the first value and F8 the first key.
                Call(form, "MainForm_KeyDown", null, new KeyEventArgs(Keys.F9));
                Assert.Equal("(Default)", Selected(form).Text);
                Call(form, "MainForm_KeyDown", null, new KeyEventArgs(Keys.F8));
                Assert.Equal("b", Selected(form).Text);
                Select(form, "z");
                // The preview label shows the string data of the selected value.
                Assert.Equal("text", Get<Label>(form, "lblPreview").Text);
            }
        }

        [Fact]
        public void DeleteRemovesAValueAKeyTreeAfterYesAndEmptiesTheDefault() {
            this.Key.CreateNewKey("b").CreateNewKey("c");
            SetValue(this.Key, "z", RegistryValueKind.String, "text");
            SetValue(this.Key, "", RegistryValueKind.String, "default");
            using (MainForm form = StartAtKey()) {
                Select(form, "z");
                // A value is deleted with no question asked.
                Call(form, "mnuDelete_Click", null, EventArgs.Empty);
                Select(form, "(Default)");
                // Deleting (Default) empties it, but it stays in the list.
                Call(form, "mnuDelete_Click", null, EventArgs.Empty);
                Select(form, "b");
                string question = null;
                // Deleting a key asks first. The callback records the question and answers Yes,
                // and disposing it stops the timer.
                using (OnMessageBox(text => question = text, DialogResult.Yes)) {
                    Call(form, "mnuDelete_Click", null, EventArgs.Empty);
                }
                Assert.StartsWith("This will delete this key", question);
                Assert.Equal(new[] { "(Default)" }, Texts(form));
                // The default value now reads as an empty string.
                Assert.Equal("", Find(this.Key, "(Default)").Value);
                // OpenSubKey gives null for a missing key, so "b" is gone, and "c" with it.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"software\" + this.Key.Text + @"\b"));
            }
        }

        [Theory]
        [InlineData(false, "ViewValueForm")]
        [InlineData(true, "EditValueForm")]
        public void OpeningAValueFollowsAlwaysEdit(bool alwaysEdit, string formName) {
            SetValue(this.Key, "z", RegistryValueKind.String, "text");
            // Settings writes to the real HKEY_CURRENT_USER, so the finally block puts back false,
            // the default.
            Settings.AlwaysEdit = alwaysEdit;
            try {
                using (MainForm form = StartAtKey()) {
                    string shown = null;
                    // The callback reads the shown data and closes the dialog, which lets the
                    // modal Open call return.
                    using (OnDialog(formName, dialog => { shown = Control(dialog, "txtData").Text; dialog.Close(); })) {
                        Open(form, "z");
                    }
                    Assert.Equal("text", shown);
                }
            } finally {
                Settings.AlwaysEdit = false;
            }
        }

    }
}
