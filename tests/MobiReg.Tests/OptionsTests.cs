/*
 * These tests drive the main form's menu to check the options, about and find dialogs. Each test
 * starts a form and sets a handler for the dialog that a menu item opens. It clicks the item
 * inside that handler's using block and checks the results once the block ends. The options test
 * then starts a second form to see that the saved settings are applied when a form is built. Its
 * finally block puts both settings back so that later tests see the defaults.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MobiReg.Tests {
    public class OptionsTests : TestKeyBase {

        [Fact]
        public void OptionsChangeMainFormAtOnceAndAfterARestartAndExitCloses() {
            try {
                using (MainForm form = Start()) {
                    using (OnDialog("OptionsForm", dialog => {
                        ((CheckBox)Control(dialog, "chbShowExit")).Checked = true;
                        ((CheckBox)Control(dialog, "chbShowPreview")).Checked = false;
                        // Button index 0 is the one these tests press to confirm a dialog.
                        Click(dialog, 0);
                    })) {
                        Get<MenuItem>(form, "mnuOptions").PerformClick();
                    }
                    // The change must show on the form that is already open, not only after a
                    // restart.
                    Assert.False(Get<Label>(form, "lblPreview").Visible);
                    // With the preview label hidden, the list is expected to fill the whole client
                    // area.
                    Assert.Equal(form.ClientSize, Get<ListView>(form, "list").Size);
                }
                Assert.True(Settings.ShowExit);
                Assert.False(Settings.ShowPreview);
                // A fresh form checks that ShowExit, stored by the first form, is read when a form
                // starts.
                using (MainForm form = Start()) {
                    MenuItem menu = Get<MenuItem>(form, "mnuMenu");
                    // The Exit item and the separator before it are expected to be the last two
                    // entries of the menu.
                    Assert.Equal(new[] { "-", "Exit" }, menu.MenuItems.Cast<MenuItem>().Skip(menu.MenuItems.Count - 2).Select(item => item.Text));
                    menu.MenuItems[menu.MenuItems.Count - 1].PerformClick();
                    // Exit is expected to close the form, so it is no longer visible.
                    Assert.False(form.Visible);
                }
            } finally {
                // These are reset even when an assertion above fails, so other tests do not
                // inherit the changed settings.
                Settings.ShowExit = false;
                Settings.ShowPreview = true;
            }
        }

        [Fact]
        public void AboutShowsNameVersionAndAddress() {
            string text = null;
            using (MainForm form = Start())
            using (OnDialog("Form", dialog => {
                text = Control(dialog, "lblText").Text;
                dialog.Close();
            })) {
                Get<MenuItem>(form, "mnuAbout").PerformClick();
            }
            Assert.Equal("MobiReg\n1.0.0.0\n\nhttp://www.mobile-tools.example/", text);
        }

        [Fact]
        public void FindListsKeysAndValuesWhoseNameHoldsTheText() {
            // A random suffix keeps the word from matching any other name under the test key.
            string word = "zebra" + Guid.NewGuid().ToString("N").Substring(0, 6);
            this.Key.CreateNewKey("has-" + word);
            SetValue(this.Key, word.ToUpperInvariant() + "-value", RegistryValueKind.DWord, 1u);
            SetValue(this.Key, "other", RegistryValueKind.DWord, 1u);
            string[] results = null;
            using (MainForm form = Start())
            using (OnDialog("FindForm", dialog => {
                // The names stored under the test key mix cases, so an upper-case search checks
                // that matching ignores case, and "other" must not be listed.
                Control(dialog, "txtFind").Text = word.ToUpperInvariant();
                Click(dialog, 0);
                results = ((ListBox)Control(dialog, "lsbResults")).Items.Cast<string>().ToArray();
                dialog.Close();
            })) {
                Get<MenuItem>(form, "mnuSearchFind").PerformClick();
            }
            string path = this.Key.FullKeyPath + "\\";
            // Results are full paths, with the key listed before the value.
            Assert.Equal(new[] { path + "has-" + word, path + word.ToUpperInvariant() + "-value" }, results);
        }

    }
}
