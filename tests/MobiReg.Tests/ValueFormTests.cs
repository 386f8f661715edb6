/*
 * These tests cover the value, new key, rename and properties dialogs. Some tests open a dialog
 * from the main form's menu, and others build it directly around a registry item. Values are read
 * back from the test key to check their kind, their data and the text that GetValueAsString gives.
 * Bad input must show a message, leave the dialog's result other than OK and write nothing.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MobiReg.Tests {
    public class ValueFormTests : TestKeyBase {

        /// <summary>
        /// Each row gives a menu item, the kind it creates, the text typed and the data expected
        /// back. 5000000000 is beyond the 32-bit range, so it needs a QWORD, and the multi-string
        /// text splits on CRLF into two strings.
        /// </summary>
        [Theory]
        [InlineData("mnuNewString", RegistryValueKind.String, "hello", "hello")]
        [InlineData("mnuNewBinary", RegistryValueKind.Binary, "0A FF", new byte[] { 0x0A, 0xFF })]
        [InlineData("mnuNewDWord", RegistryValueKind.DWord, "42", 42u)]
        [InlineData("mnuNewQWord", RegistryValueKind.QWord, "5000000000", 5000000000ul)]
        [InlineData("mnuNewMultiString", RegistryValueKind.MultiString, "a\r\nb", new[] { "a", "b" })]
        [InlineData("mnuNewExpandableString", RegistryValueKind.ExpandString, "%PATH%", "%PATH%")]
        public void NewValueOfEachKindReadsBackAsTyped(string menu, RegistryValueKind kind, string text, object expected) {
            using (MainForm form = StartAtKey()) {
                using (OnDialog("EditValueForm", dialog => {
                    Control(dialog, "txtName").Text = "v";
                    Control(dialog, "txtData").Text = text;
                    Click(dialog, 0);
                })) {
                    Get<MenuItem>(form, menu).PerformClick();
                }
                // The new value is expected to be selected in the list after the dialog closes.
                Assert.Equal("v", Selected(form).Text);
            }
            RegistryItem item = Find(this.Key, "v");
            Assert.Equal(kind, item.ValueKind);
            Assert.Equal(expected, item.Value);
            // The text form must equal what was typed, so editing a value shows the same text
            // again.
            Assert.Equal(text, item.GetValueAsString());
        }

        /// <summary>
        /// "12x" holds a non-digit, and "0A F" ends with a single hex digit that cannot make a
        /// byte.
        /// </summary>
        [Theory]
        [InlineData(RegistryValueKind.DWord, "12x")]
        [InlineData(RegistryValueKind.Binary, "0A F")]
        public void BadDataIsReportedAndNothingIsWritten(RegistryValueKind kind, string text) {
            // The item comes from CreateNewValueDeferred, so the last check shows whether a
            // refused OK still wrote a value named "bad".
            using (EditValueForm form = new EditValueForm(this.Key.CreateNewValueDeferred(kind))) {
                Control(form, "txtName").Text = "bad";
                Control(form, "txtData").Text = text;
                string message = null;
                using (OnMessageBox(shown => message = shown, DialogResult.OK)) {
                    Click(form, 0);
                }
                Assert.False(string.IsNullOrEmpty(message));
                // After the error the dialog keeps a result other than OK, so it does not close as
                // accepted.
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
            }
            Assert.Null(Find(this.Key, "bad"));
        }

        [Fact]
        public void AnExpandableStringSurvivesAnEditUnchanged() {
            SetValue(this.Key, "path", RegistryValueKind.ExpandString, "%P%");
            using (EditValueForm form = new EditValueForm(Find(this.Key, "path"))) {
                // Pressing OK without changes must store "%P%" as typed and not expanded.
                Click(form, 0);
            }
            Assert.Equal("%P%", (string)Find(this.Key, "path").Value);
        }

        [Fact]
        public void ViewValueFormEditClosesWithOkAfterTheEditorsOk() {
            SetValue(this.Key, "z", RegistryValueKind.String, "old");
            using (ViewValueForm form = new ViewValueForm(Find(this.Key, "z"))) {
                // The view dialog's data box is read-only, and its button 0 opens the editor. The
                // view is expected to close with OK once the editor accepts.
                Assert.True(((TextBox)Control(form, "txtData")).ReadOnly);
                using (OnDialog("EditValueForm", dialog => {
                    Control(dialog, "txtData").Text = "new";
                    Click(dialog, 0);
                })) {
                    Click(form, 0);
                }
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal("new", Find(this.Key, "z").Value);
        }

        [Fact]
        public void NewKeyFormCreatesTheKeyThatMainFormSelects() {
            using (MainForm form = StartAtKey()) {
                using (OnDialog("NewKeyForm", dialog => {
                    Control(dialog, "txtName").Text = "child";
                    Click(dialog, 0);
                })) {
                    Get<MenuItem>(form, "mnuNewKey").PerformClick();
                }
                // The new key is expected to be selected after the dialog closes.
                Assert.Equal("child", Selected(form).Text);
            }
            Assert.True(Find(this.Key, "child").IsKey);
        }

        [Fact]
        public void RenameKeepsKindAndDataUnderTheNewName() {
            SetValue(this.Key, "old", RegistryValueKind.DWord, 7u);
            using (MainForm form = StartAtKey()) {
                // The value must be selected first, because the rename menu acts on the selected
                // item.
                Select(form, "old");
                using (OnDialog("RenameForm", dialog => {
                    Control(dialog, "txtName").Text = "new";
                    Click(dialog, 0);
                })) {
                    Get<MenuItem>(form, "mnuRename").PerformClick();
                }
                Assert.Equal("new", Selected(form).Text);
            }
            // The old name must be gone, so the rename does not leave a copy behind.
            Assert.Null(Find(this.Key, "old"));
            Assert.Equal(RegistryValueKind.DWord, Find(this.Key, "new").ValueKind);
            Assert.Equal(7u, Find(this.Key, "new").Value);
        }

        [Fact]
        public void PropertiesShowAKeysFullPath() {
            this.Key.CreateNewKey("child");
            string text = null;
            using (MainForm form = StartAtKey()) {
                Select(form, "child");
                using (OnDialog("PropertiesForm", dialog => {
                    text = Control(dialog, "txtProperties").Text;
                    dialog.Close();
                })) {
                    Get<MenuItem>(form, "mnuProperties").PerformClick();
                }
            }
            // The path shown is expected to run from HKEY_CURRENT_USER\software through the test
            // key's name down to the child.
            Assert.Contains(@"HKEY_CURRENT_USER\software\" + this.Key.Text + @"\child", text);
        }

    }
}
